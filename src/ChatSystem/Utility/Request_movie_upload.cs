/*
 * Saves video files for a request and records each one through
 * RequestRepository.add_request_movie, using the request id and movie title from the query string.
 * Only eight video extensions are accepted. The plain-text reply is 1 when the last file was saved
 * or a format message when it was rejected, and any exception writes its message instead.
 */
using ActPal.Repository.Requests;
using DBConnection;
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;

namespace ChatSystem.Utility
{
    public class Request_movie_upload : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                string fileName = "";
                string serverPath = "";
                string imgNames = "";

                int UserId = (Convert.ToInt32(context.Session["UserID"]));
                if (context.Request.Files.Count > 0)
                {
                    var files = context.Request.Files;
                    // A missing reqId converts to 0 and is stored as is; a missing movieTitle
                    // throws on ToString, and the catch writes that error.
                    int Req_id = Convert.ToInt32(context.Request.QueryString["reqId"]);
                    string videoMov_TITLE = context.Request.QueryString["movieTitle"].ToString();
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






                        if (ext == ".mp4" || ext == ".avi" || ext == ".wmv" || ext == ".flv" || ext == ".mov" || ext == ".m4v" || ext == ".mpg" || ext == ".vob")
                        {
                            // The generated name is the timestamp digits, index, underscore and a
                            // random number from 1 to 999998, with the user id appended directly.
                            // For example, index 0, random 55 and user 9 give <digits>0_559.mov.
                            fileName = DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace(" ", "").Replace(":", "").Replace("PM", "") + i + "_" + rand.Next(1, 999999) + UserId + ext;

                            if (i == 0)
                                imgNames += fileName;
                            else
                                imgNames = imgNames + "," + fileName;


                            serverPath = System.IO.Path.Combine(context.Server.MapPath("~/Content/videos/request_videos/"), fileName);

                            file.SaveAs(serverPath);

                            // Success is reported as 1 instead of a path, so the client never
                            // receives the stored name.
                            serverPath = "1";

                            RequestRepository rr = new RequestRepository();
                            // Only the generated file name is stored, not its folder, which stays
                            // fixed as request_videos.
                            rr.add_request_movie(fileName, Req_id, videoMov_TITLE);
                        }
                        else
                        {
                            // Rejected files are not saved, and this text replaces a 1 left by an
                            // earlier file.
                            serverPath = "Please follow only these format video .mp4, .avi, .wmv, .flv, .mov, .m4v, .mpg, .vob!";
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

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
