/*
 * Receives multipart uploads and saves each posted file under a generated name, sending audio and
 * video extensions to one shared folder and extensions found in
 * GroupTopicMediaUpload.documentTypes to another. Files are taken in posted order and serverPath
 * is overwritten each time, so the plain-text reply holds only the last file's outcome: its
 * absolute URL or a rejection message. A request with no files gets an empty body. Any exception
 * writes its message instead, and files saved before it stay on disk.
 */
using DBConnection;
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace ChatSystem.Utility
{
    public class GroupTopicCommentMedia : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                string fileName = "";
                string serverPath = "";
                string imgNames = "";
                if (context.Request.Files.Count > 0)
                {
                    var files = context.Request.Files;
                    Random rand = new Random();
                    for (int i = 0; i < files.Count; i++)
                    {
                        var file = files[i];
                        // For IE the posted name is split on backslashes and only the last segment
                        // is kept, so C:\clips\a.mp4 becomes a.mp4; names from other browsers are
                        // used as they arrive.
                        if (HttpContext.Current.Request.Browser.Browser.ToUpper() == "IE" || HttpContext.Current.Request.Browser.Browser.ToUpper() == "INTERNETEXPLORER")
                        {
                            string[] testfiles = file.FileName.Split(new char[] { '\\' });
                            fileName = testfiles[testfiles.Length - 1];
                        }
                        else
                        {
                            fileName = file.FileName;
                        }
                        // GetExtension keeps the dot, and ToLower lets '.MP4' match the '.mp4'
                        // literal below.
                        var ext = Path.GetExtension(fileName).ToLower();

                        if (ext == ".webm" || ext == ".mkv" || ext == ".flv" || ext == ".vob" || ext == ".ogg" || ext == ".ogv" || ext == ".drc" || ext == ".gif" || ext == ".gifv" || ext == ".mng"
                         || ext == ".avi" || ext == ".mov" || ext == ".qt" || ext == ".wmv" || ext == ".yuv" || ext == ".rm" || ext == ".rmvb" || ext == ".asf" || ext == ".amv" || ext == ".mp4" || ext == ".m4p"
                         || ext == ".m4v" || ext == ".mpg" || ext == ".mp2" || ext == ".mpeg" || ext == ".mpe" || ext == ".mpv" || ext == ".mpg" || ext == ".mpeg" || ext == ".m2v" || ext == ".m4v" || ext == ".svi"
                         || ext == ".3gp" || ext == ".3g2" || ext == ".mxf" || ext == ".roq" || ext == ".nsv" || ext == ".f4v" || ext == ".f4p" || ext == ".f4a" || ext == ".f4b" || ext == ".3gp"
                         || ext == ".aa" || ext == ".aac" || ext == ".aiff" || ext == ".mp3" || ext == ".webm" || ext == ".wv" || ext == ".wma" || ext == ".wav" || ext == ".vox" || ext == ".tta" || ext == ".ogg"
                         || ext == ".mogg" || ext == ".mpeg" || ext == ".m2v" || ext == ".m4v" || ext == ".svi")
                        {

                            // The name is the timestamp with separators removed, then the loop
                            // index, an underscore, a random number from 1 to 999998 and the
                            // extension; for index 1 and random 4711 it ends in 1_4711.mp4.
                            fileName = DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace(" ", "").Replace(":", "").Replace("PM", "") + i + "_" + rand.Next(1, 999999) + ext;

                            // Appends each generated name to a comma-separated list, with the
                            // first file added without a leading comma.
                            if (i == 0)
                                imgNames += fileName;
                            else
                                imgNames = imgNames + "," + fileName;


                            // MapPath turns the app-relative folder into a disk path for SaveAs,
                            // and the URL built next reuses the same generated name.
                            serverPath = System.IO.Path.Combine(context.Server.MapPath("~/Content/sharedFiles/audioVideo/"), fileName);

                            file.SaveAs(serverPath);

                            serverPath = "https://www.site.example/Content/sharedFiles/audioVideo/" + fileName;
                        }
                        else if (ChatSystem.Controllers.GroupTopicMediaUpload.documentTypes.Contains(ext))
                        {
                            fileName = DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace(" ", "").Replace(":", "").Replace("PM", "") + i + "_" + rand.Next(1, 999999) + ext;

                            if (i == 0)
                                imgNames += fileName;
                            else
                                imgNames = imgNames + "," + fileName;


                            serverPath = System.IO.Path.Combine(context.Server.MapPath("~/Content/sharedFiles/files/"), fileName);

                            file.SaveAs(serverPath);

                            serverPath = "https://www.site.example/Content/sharedFiles/files/" + fileName;
                        }
                        else
                        {
                            // A rejected file is not saved, and this message replaces whatever an
                            // earlier file set; a later accepted file replaces it again.
                            serverPath = "This type of file is not accepted.";
                        }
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

        /// <summary>
        /// Returning false makes ASP.NET create a fresh handler for each request rather than reuse
        /// one instance.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
