/*
 * Saves request documents sent by a logged-in user and records each one through RequestRepository.
 * The user comes from the session's UserID, and the title and target id come from the query
 * string. Each accepted file is written under a name built from the title and stored with
 * add_request_document. The plain-text reply carries the last file's site-relative path, or 0 if
 * that file was rejected. An exception ends the request with nothing written.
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
    /// <summary>
    /// IReadOnlySessionState gives the handler read access to Session, where UserID is taken from.
    /// </summary>
    public class Request_doc_upload : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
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
                    // A missing title throws here, so the catch below ends the request with an
                    // empty reply.
                    string title = context.Request.QueryString["title"].ToString();
                    int Req_id = Convert.ToInt32(context.Request.QueryString["frndId"]);
                    // A missing or zero frndId converts to 0, and the document is then tied to the
                    // uploader's own id.
                    if (Req_id == 0)
                    {
                        Req_id = UserId;
                    }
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


                        if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".doc" || ext == ".docx" || ext == ".xls" || ext == ".pdf" || ext == ".xlsx" || ext == ".vsdx" || ext == ".rtf" || ext == ".bmp"
                             || ext == ".ppt" || ext == ".pptx" || ext == ".txt" || ext == ".mp3" || ext == ".wav")
                        {

                            // Path.GetFileName drops any path in the title and spaces become
                            // underscores, followed by the timestamp digits, index, random number
                            // and user id. For example, title 'my report', index 0, random 42 and
                            // user 7 give my_report_<digits>0_427.pdf, with the random number and
                            // user id running together.
                            fileName = Path.GetFileName(title.Replace(' ', '_')) + "_" + DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace(" ", "").Replace(":", "").Replace("PM", "") + i + "_" + rand.Next(1, 999999) + UserId + ext;

                            if (i == 0)
                                imgNames += fileName;
                            else
                                imgNames = imgNames + "," + fileName;


                            serverPath = System.IO.Path.Combine(context.Server.MapPath("~/Content/images/Request_Document/"), fileName);

                            file.SaveAs(serverPath);

                            serverPath = "/Content/images/Request_Document/" + fileName;


                            RequestRepository rr = new RequestRepository();
                            // Stores the generated name with the raw title, extension, uploader
                            // and target id; the last argument is always 0 here.
                            rr.add_request_document(fileName, title, ext, UserId, Req_id, 0);
                        }
                        else
                        {
                            serverPath = "0";
                        }


                    }
                }
                context.Response.ContentType = "text/plain";
                context.Response.Write(serverPath);
            }
            catch
            {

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
