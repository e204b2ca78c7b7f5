/*
 * Builds the site's outgoing mails as plain-text bodies and hands each to one Send method, which
 * configures an SmtpClient from Web.config and reports success as a string. The registration mail
 * carries a confirmation link whose mailid is the member's email, AES-encrypted and Base64-encoded
 * by Encrypt and then URL-encoded. Encrypt and Decrypt both take their key and IV from Cipher, so
 * a value encrypted here can be read back by Decrypt only with the same MailLinkKey setting and
 * the same text encoding.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using Models;

namespace ChatSystem.Controllers
{
    /// <summary>
    /// The site's mails, sent with SmtpClient as Web.config's mailSettings say. Each Send answers "y", or "n" when the mail could not be sent.
    /// </summary>
    public class Mailer
    {
        public string UserRegistration(string email, string name, string password)
        {
            // The email is encrypted as UTF-16 (Encoding.Unicode), so whoever decrypts the mailid
            // must pass Encoding.Unicode to Decrypt to get the same text back.
            string link = SiteUrl() + "/Account/EmailConfirmation?mailid=" + HttpUtility.UrlEncode(Encrypt(email, Encoding.Unicode));
            return Send(email, "Verify your ChatSystem account",
                "Dear " + name + ",\r\n\r\nThank you for registering. Please verify your email by opening this link:\r\n" + link + "\r\n");
        }

        public string ServiceProvider_Registration(string email, string user, string password)
        {
            return Send(email, "You are a ChatSystem service provider",
                "Dear " + user + ",\r\n\r\nThank you for joining us as a service provider. Your user name is " + user + " and your password is " + password + ".\r\n");
        }

        public string ForgetPassword(string email, string name, string password)
        {
            return Send(email, "Your ChatSystem password", "Dear " + name + ",\r\n\r\nYour password is: " + password + "\r\n");
        }

        public string ContactUS(ContactUsModel contact)
        {
            return Send(ConfigurationManager.AppSettings["SupportEmail"], "Contact us: " + contact.Person_Name,
                "From: " + contact.Person_Name + " <" + contact.Email + "> " + contact.Phone + "\r\n\r\n" + contact.Message + "\r\n");
        }

        string Send(string to, string subject, string body)
        {
            try
            {
                using (var message = new MailMessage(ConfigurationManager.AppSettings["SupportEmail"], to, subject, body))
                using (var client = new SmtpClient())
                {
                    // Mono's SmtpClient reads only the network part of Web.config's mailSettings: apply the delivery method here. The pickup folder is named relative to the site.
                    var settings = (SmtpSection)WebConfigurationManager.GetSection("system.net/mailSettings/smtp");
                    client.DeliveryMethod = settings.DeliveryMethod;
                    if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                    {
                        client.PickupDirectoryLocation = HostingEnvironment.MapPath("~/" + settings.SpecifiedPickupDirectory.PickupDirectoryLocation);
                        // The pickup delivery writes one file per mail into the folder, so the
                        // folder is created first; CreateDirectory does nothing when it already
                        // exists.
                        Directory.CreateDirectory(client.PickupDirectoryLocation);
                    }
                    client.Send(message);
                }
                return "y";
            }
            catch (Exception)
            {
                // Any exception, whether from reading the mail settings, building the message or
                // sending it, becomes "n" with no detail kept.
                return "n";
            }
        }

        static string SiteUrl()
        {
            // Needs a current HTTP request, because it reads HttpContext.Current; the result holds
            // the scheme, host and port, with no path, so the link works on whatever host served
            // the request.
            return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
        }

        static Aes Cipher()
        {
            var aes = Aes.Create();
            // The key and IV are read one after the other from the same derived byte stream, so
            // the IV is the 16 bytes that follow the 32-byte key; the same MailLinkKey always
            // gives the same pair.
            var key = new Rfc2898DeriveBytes(ConfigurationManager.AppSettings["MailLinkKey"], Encoding.ASCII.GetBytes("ChatSystemMail"));
            aes.Key = key.GetBytes(32);
            aes.IV = key.GetBytes(16);
            return aes;
        }

        public static string Encrypt(string text, Encoding encoding)
        {
            using (var aes = Cipher())
            {
                byte[] plain = encoding.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string Decrypt(string text, Encoding encoding)
        {
            using (var aes = Cipher())
            {
                // A '+' in Base64 text that passes through a query-string decode once too often
                // comes back as a space, and this puts it back before decoding; a string that
                // still isn't valid Base64 throws FormatException.
                byte[] cipher = Convert.FromBase64String(text.Replace(' ', '+'));
                return encoding.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
