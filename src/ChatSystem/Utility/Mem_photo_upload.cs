using ActPal.Repository.Member;
using DBConnection;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;

namespace ChatSystem.Utility
{
    /// <summary>
    /// Stores member gallery photos. The session is only read, to get the user id. Each image is
    /// turned upright from its EXIF orientation, re-encoded, saved in a per-user folder and
    /// recorded against the album from the query string.
    /// </summary>
    public class Mem_photo_upload : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                string fileName = "";
                string serverPath = "";
                string imgNames = "";

                // Convert.ToInt32(null) is 0, so a missing session answers "0" and nothing is
                // saved.
                int UserId = (Convert.ToInt32(context.Session["UserID"]));

                if (UserId == 0)
                {
                    context.Response.ContentType = "text/plain";
                    context.Response.Write("0");
                    return;
                }
                else
                {
                    // Each user has their own folder, created on first upload.
                    string pathch = "~/Content/images/gallery-photo/" + UserId;
                    if (!System.IO.Directory.Exists(context.Server.MapPath(pathch)))
                    {
                        System.IO.Directory.CreateDirectory(context.Server.MapPath(pathch));
                    }
                }

                if (context.Request.Files.Count > 0)
                {
                    var files = context.Request.Files;

                    // A missing "album" converts to 0. A non-numeric value throws, and the
                    // exception message becomes the response.
                    int album_id = Convert.ToInt32(context.Request.QueryString["album"]);
                    Random rand = new Random();
                    for (int i = 0; i < files.Count; i++)
                    {
                        var file = files[i];
                        if (HttpContext.Current.Request.Browser.Browser.ToUpper() == "IE" || HttpContext.Current.Request.Browser.Browser.ToUpper() == "INTERNETEXPLORER")
                        {
                            string[] testfiles = file.FileName.Split(new char[] { '\\' });
                            fileName = testfiles[testfiles.Length - 1];
                        }
                        else
                        {
                            fileName = file.FileName;
                        }
                        var ext = Path.GetExtension(fileName).ToLower();

                        // Decoding happens before the extension check below. A file that is not an
                        // image throws here and ends the whole request with the exception message.
                        Byte[] ImageByte = new Byte[file.ContentLength];
                        file.InputStream.Read(ImageByte, 0, file.ContentLength);
                        System.Drawing.Image originalImage = System.Drawing.Image.FromStream(new MemoryStream(ImageByte));

                        //Check for the Orientationisset or not  
                        if (originalImage.PropertyIdList.Contains(274))
                        {
                            var orientation = (int)originalImage.GetPropertyItem(274).Value[0];

                            switch (orientation)
                            {
                                case 1:
                                    // No rotation required.  
                                    break;
                                case 8:
                                    originalImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                    break;
                                case 3:
                                    originalImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                    break;
                                case 6:
                                    originalImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                    break;
                            }
                        }

                        // Re-encoding bakes the rotation into the pixels of the stored file.
                        Bitmap mynewImg = new Bitmap(originalImage);
                        MemoryStream strm = new MemoryStream();
                        // The encoder format is chosen from the file extension.
                        mynewImg.Save(strm, ChatSystem.Controllers.GroupTopicMediaUpload.imageFormat(ext));
                        // Rewinding is required so the read and the later FromStream both start at
                        // the first byte.
                        strm.Position = 0;
                        byte[] arrayBuffer = new byte[strm.Length + 1];
                        strm.Read(arrayBuffer, 0, arrayBuffer.Length);
                        strm.Position = 0;
                        // GDI+ needs strm to stay open for NewImg's lifetime, so strm must not be
                        // disposed before NewImg.Save.
                        System.Drawing.Image NewImg = System.Drawing.Image.FromStream(strm);




                        // Only these extensions are stored. Anything else answers "0", after
                        // having been decoded anyway.
                        if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".bmp" || ext == ".gif")
                        {
                            // Timestamp, index, "_", random number, user id, extension. The random
                            // number and the id run together: random 42 and user 7 give
                            // "<timestamp>0_427.png".
                            fileName = DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace(" ", "").Replace(":", "").Replace("PM", "") + i + "_" + rand.Next(1, 999999) + UserId + ext;

                            if (i == 0)
                                imgNames += fileName;
                            else
                                imgNames = imgNames + "," + fileName;


                            serverPath = System.IO.Path.Combine(context.Server.MapPath("~/Content/images/gallery-photo/" + UserId), fileName);

                            NewImg.Save(serverPath);

                            // The client gets a relative URL two levels up, not a physical path.
                            serverPath = "../../Content/images/gallery-photo/" + UserId + "/" + fileName;

                            PhotoGalleryRepository ps = new PhotoGalleryRepository();
                            // The database row is added only after the file is written.
                            ps.add_member_photos(fileName, UserId, album_id, 0);



                        }
                        else
                        {
                            serverPath = "0";
                        }
                        NewImg.Dispose(); mynewImg.Dispose(); originalImage.Dispose();

                    }

                }
                context.Response.ContentType = "text/plain";
                context.Response.Write(serverPath);
            }
            catch (Exception ex)
            {
                context.Response.ContentType = "text/plain";
                context.Response.Write(ex.Message);
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }


    }

}
