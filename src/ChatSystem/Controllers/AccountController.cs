/*
 * Handles sign-up, sign-in, password reminder, email confirmation and sign-out against the
 * UserProfile set of ChatSystemEntites. Registration saves a profile, may submit a pending request
 * through HomeController.sumbitRequestOnLoginReg, and mails the new user through Mailer. Login
 * accepts only active, email-confirmed profiles, fills Session with identity values and returns a
 * redirect URL string or "-1" for client script to act on. EmailConfirmation decrypts an email
 * passed to it and marks that profile confirmed, which Login needs. Messages for the next page
 * travel in TempData, and LogOut clears the Session that Login filled.
 */
using DBConnection;
using Models;
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;

namespace ChatSystem.Controllers
{
    /// <summary>
    /// This Account Controller is used for purpose of login and create account 
    /// 
    /// </summary>
    /// 
    [AllowAnonymous]
    public class AccountController : Controller
    {
        /// <summary>
        /// Set only by the ctx = dbcontext = new ChatSystemEntites() pattern inside using blocks,
        /// so after each block ends it refers to a disposed context; read it only inside those
        /// blocks.
        /// </summary>
        ChatSystemEntites dbcontext;


        //
        // GET: /Account/

        public ActionResult Index()
        {
            return View();
        }


        #region Register


        /// <summary>
        /// Full-page registration view; the partial below is also what RegistrationSubmit returns
        /// when the posted model fails validation.
        /// </summary>
        public ActionResult registration()
        {
            return View();
        }
        public ActionResult _registration()
        {
            return PartialView();
        }
        /// <summary>
        /// This registration Submit is used for  Registration Save
        /// </summary>
        [HttpPost]
        public ActionResult RegistrationSubmit(RegistrationViewModel user)
        {
            // Returns a script that reloads the page on success, or the _registration partial
            // carrying ModelState errors when validation fails.
            try
            {
                // Performing all Database Start _ SQL Queries Here;
                if (ModelState.IsValid)
                {
                    #region Database Processing
                    using (var ctx = new ChatSystemEntites())
                    {
                        // Set on the view model before SetValues runs, so the stored value is 1
                        // whatever the form posted.
                        user.Mem_Login_Status = 1;// Not Allow to user to change this property
                        var rec = new UserProfileModel();
                        // Marking the empty entity Added and then copying values lets SetValues
                        // fill every property whose name matches one on RegistrationViewModel;
                        // properties with no match keep their defaults.
                        ctx.Entry(rec).State = EntityState.Added;
                        ctx.Entry(rec).CurrentValues.SetValues(user);
                        ctx.SaveChanges();
                        // Read after SaveChanges, when EF has written any store-generated key back
                        // to the entity, so the new member id can be passed on.
                        int memid = rec.Mem_ID;
                        if(user.requestId > 0)
                        {
                            int optionId = user.requestId;
                            // The request is submitted only if a RequestDetail row with this id
                            // has Request_Status 1; otherwise nothing is submitted and no
                            // registration message is set here.
                            if (ctx.RequestDetail.Where(reqDet => reqDet.Request_Status == 1 && reqDet.Request_Details_ID == optionId).Count() > 0)
                            {
                                HomeController homeController = new HomeController();
                                string reqno = homeController.sumbitRequestOnLoginReg(optionId, memid);
                                // A result of "0" selects the message that the member provides
                                // this service; that message is stored under the "reqno" key, not
                                // "regmsg".
                                if (reqno != "0")
                                {
                                    TempData["regmsg"] = string.Format(@"Request Number is " + reqno + " . Request Number isYour request would be analyzed and update you quickly once it confirmed. {0} you are Successfully Registered." + Environment.NewLine + " The Verification Link Sent on Your Registered Email ID . Please Verfiy", user.Mem_Name);
                                }
                                else
                                {
                                    TempData["reqno"] = string.Format(@"You are the Service Provider of this Service So You can't apply for this");
                                }
                            }

                        }
                        else
                        {
                            TempData["regmsg"] = string.Format(@"{0} you are successfully registered." + Environment.NewLine + " The Verification Link Sent on Your Registered Email ID . Please Verfiy", user.Mem_Name);
                        }

                        #endregion
                        #region Mail Sending
                        Mailer mail = new Mailer();
                        string mailResult = mail.UserRegistration(user.Email, user.Mem_Name, user.Password);
                        // A result of "n" counts as a failed send and replaces whichever
                        // registration message was set above.
                        if (mailResult == "n")
                        {
                            TempData["regmsg"] = string.Format(@"{0} you are Successfully Registered." + Environment.NewLine + " The Verification Link Not Sent on Your Registered Email ID . Please Contact to support team", user.Mem_Name);
                        }
                        #endregion
                        // Reloads the current page, so the TempData messages set above are read on
                        // the next request.
                        return JavaScript("window.location = window.location.href");
                    }

                }




            }
            catch (DbEntityValidationException e)
            {
                // Flattens every property error of every entity; for errors "A" and "B" the
                // rethrown message ends " The validation errors are: A; B", and the original
                // entity errors are passed along.
                var errorMessages = e.EntityValidationErrors
                    .SelectMany(x => x.ValidationErrors)
                    .Select(y => y.ErrorMessage);

                var fullErrorMessage = string.Join("; ", errorMessages);
                var exceptionMessage = e.Message + " The validation errors are: " + fullErrorMessage;

                throw new DbEntityValidationException(exceptionMessage, e.EntityValidationErrors);
            }
            return PartialView("_registration");
        }
        #endregion

        #region login
        /// <summary>
        /// Hands the return url to the partial view through ViewBag; Login later returns it only if
        /// it is local.
        /// </summary>
        public PartialViewResult _Login(string url = "")
        {
            ViewBag.url = url;
            return PartialView();
        }
        /// <summary>
        /// This Method is used for Login Process for the   All kind of user Only From This method
        /// Admin Login Also
        /// </summary>
        /// <param name="loguser"> Parameter is used for Login gets from Model and textBox Email and Password</param>
        /// <returns> return the url to redirect to, or "-1"</returns>
        [HttpPost]
        public string Login(LoginViewModel loguser, string url)
        {
            try
            {
                #region Database Processing
                if (ModelState.IsValid)
                {
                    using (var ctx = dbcontext = new ChatSystemEntites())
                    {
                        #region Login Check...........
                        // Email matches case-insensitively while the password must match exactly;
                        // FirstOrDefault yields null when no row matches.
                        var login = ctx.UserProfile.Where(e => e.Email.ToLower() == loguser.Email.ToLower() && e.Password == loguser.Password).FirstOrDefault();
                        #endregion  // End Login Check

                        if (login != null && login.Password == loguser.Password && login.Mem_Active == true)
                        {
                            // An active account whose Email_confirm is not true falls through to
                            // the "Please Verify Your Email First." error and then "-1".
                            if (login.Email_confirm == true)
                            {
                                if (login.Email_confirm != null)
                                {
                                    // These Session keys are the ones LogOut clears; ProfilePic
                                    // falls back to the default image path when no photo is
                                    // stored.
                                    Session["UserID"] = login.Mem_ID;
                                    Session["UserEmail"] = login.Email;
                                    Session["LoginStatus"] = login.Mem_Login_Status;
                                    Session["UserName"] = login.Mem_Name + " " + login.Mem_LName;
                                    Session["ProfilePic"] = login.Mem_photo == null ? "/Content/images/default-profile.png" : login.Mem_photo;
                                    login.LastLogin = DateTime.Now;
                                    ctx.Entry(login).State = EntityState.Modified;
                                    ctx.SaveChanges();
                                    // With a request id, an active request (status 1) is submitted
                                    // and its number put in TempData; any other id returns its
                                    // status page instead of url, e.g. id 42 gives
                                    // "/Home/request_status/?req_id=42".
                                    if (loguser.requestId > 0)
                                    {
                                        int optionId = loguser.requestId;
                                        if (ctx.RequestDetail.Where(reqDet => reqDet.Request_Status == 1 && reqDet.Request_Details_ID == optionId).Count() > 0)
                                        {
                                            HomeController homeController = new HomeController();
                                            string reqno = homeController.sumbitRequestOnLoginReg(optionId, login.Mem_ID);
                                            if (reqno != "0")
                                            {
                                                TempData["reqno"] = string.Format(@"Request Number is " + reqno + " . Your request would be analyzed and update you quickly once it confirmed.", login.Mem_Name, Environment.NewLine);
                                            }
                                            else
                                            {
                                                TempData["reqno"] = string.Format(@"You are the Service Provider of this Service So You can't apply for this");
                                            }
                                        }
                                        else
                                        {
                                           return "/Home/request_status/?req_id=" + optionId;
                                        }

                                    }
                                    // Only a local URL is returned, which keeps the redirect on
                                    // this site; any other value gives "/dashboard/".
                                    if (Url.IsLocalUrl(url))
                                        return url;
                                    else
                                        return "/dashboard/";
                                }
                            }
                            ModelState.AddModelError("", "Please Verify Your Email First.");
                        }
                        else if (login == null)
                        {
                            ModelState.AddModelError("", "Check Your Credential!");
                        }
                        else if (login.Mem_Active == false)
                        {
                            ModelState.AddModelError("", "You are deactivated by admin please contact with customer care!");
                        }
                    }
                }
                #endregion
                // "-1" means no login took place: an invalid model, wrong credentials, or an
                // inactive or unconfirmed account.
                return "-1";
            }
            catch (Exception ex)
            {
                // Any exception, database failures included, is reported with the same "-1" as
                // rejected credentials.
                return "-1";
            }
        }

        #endregion

        #region ForgotPassword


        [HttpGet]
        public ActionResult ForgotPassword()
        {
            return View();
        }


        /// <summary>
        /// Check duplicate Email if already exist.
        /// </summary>
        [HttpPost]


        public JsonResult CheckDuplicateEmail(string Email)
        {
            using (var ctx = new ChatSystemEntites())
            {

                var member = ctx.UserProfile.Where(e => e.Email.ToLower() == Email.Trim().ToLower()).FirstOrDefault();
                if (member == null)
                {
                    return Json(true, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(string.Format("An account for {0} already exists.", Email), JsonRequestBehavior.AllowGet);
                }
            }
        }





        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ForgetPass(string mailid)
        {
            using (var ctx = dbcontext = new ChatSystemEntites())
            {
                // An Equals match on the email as given, not the lowercased comparison Login uses.
                var memb = dbcontext.UserProfile.Where(u => u.Email.Equals(mailid)).FirstOrDefault();
                if (memb != null)
                {
                    // The success message is set first and replaced only if the mailer returns
                    // "n"; either way the user goes to Home/Index, while an unknown email stays on
                    // the ForgotPassword view with its message.
                    TempData["forgetpssmsg"] = string.Format(@"Dear {0} ! Pasword Send to your Registered Email ID. Please Check.", memb.Mem_Name);
                    Mailer ml = new Mailer();
                    if (ml.ForgetPassword(memb.Email, memb.Mem_Name, memb.Password) == "n")
                    {
                        TempData["forgetpssmsg"] = string.Format(@"Dear {0} ! Pasword Not Sent to your Registered Email ID. Please Contact to support team", memb.Mem_Name);
                    }
                    return RedirectToAction("Index", "Home");
                }
                else
                {
                    TempData["forgetpssmsg"] = string.Format(@"Dear, Your email id is not exist in our database.");
                }
            }
            return View("ForgotPassword");
        }

        public string checkUserEmail(string email)
        {
            // Returns the stored email when a profile matches exactly, otherwise "-1".
            using (var ctx = dbcontext = new ChatSystemEntites())
            {
                var memb = ctx.UserProfile.Where(u => u.Email.Equals(email)).FirstOrDefault();
                if (memb != null)
                {
                    return memb.Email;
                }
            }
            return "-1";
        }


        #endregion

        #region logout

        [HttpGet]
        public ActionResult LogOut()
        {
            // Session.Clear then removes every key, including LoginStatus which is not listed
            // here, and Abandon ends the session so the next request starts a new one.
            Session["UserID"] = null;
            Session["UserEmail"] = null;
            Session["UserName"] = null;
            Session["ProfilePic"] = null;
            Session.Clear();
            Session.Abandon();
            return RedirectToAction("Index", "Home");
        }

        public ActionResult EmailConfirmation(string mailid)
        {
            if (mailid != null && mailid != "")
            {
                // The parameter is decoded with Mailer.Decrypt using Encoding.Unicode (UTF-16)
                // before the exact email lookup below.
                string email = Mailer.Decrypt(mailid, System.Text.Encoding.Unicode);
                using (var ctx = dbcontext = new ChatSystemEntites())
                {
                    var memb = dbcontext.UserProfile.Where(u => u.Email == email).FirstOrDefault();
                    if (memb != null)
                    {

                        // Only an unconfirmed profile is updated and saved; an already confirmed
                        // one just gets a different message, and an unknown email gets none.
                        if (memb.Email_confirm != true)
                        {
                            memb.Email_confirm = true;
                            dbcontext.Entry(memb).State = EntityState.Modified;
                            dbcontext.SaveChanges();
                            TempData["mailconfirmmsg"] = "Dear " + memb.Mem_Name + ", Your account has been successfully verified. Please Login with your account detail!";
                        }
                        else
                        {
                            TempData["mailconfirmmsg"] = "Dear " + memb.Mem_Name + ", Your account already verify. Please Login with your account detail!";
                        }

                    }
                }
                // Both branches send a permanent (301) redirect to Home/Index, with or without a
                // message in TempData.
                return RedirectToActionPermanent("Index", "Home");
            }
            else
                return RedirectToActionPermanent("Index", "Home");
        }

        #endregion
    }
}
