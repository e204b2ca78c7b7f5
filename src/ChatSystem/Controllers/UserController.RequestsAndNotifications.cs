/*
 * Runs per-member actions for the user area of the MVC site, most of them reading the signed-in
 * member's id from session state and acting only on that member's rows. Small actions return short
 * string codes such as "0", "1" or an empty string. The list actions build one page of results
 * through repository calls, then put paging numbers in ViewBag for the partial view. Request
 * sharing and login status are written straight through the entity context. Notifications,
 * gallery, service-provider and cancel actions go through repository classes, and most actions
 * catch every exception and return a fallback value instead of an error page.
 */
using ChatSystem.Filter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

//Using Statement
using Models;
using DBConnection;
using ViewModels;

using ActPal.Repository.Member;
using ActPal.Repository.Requests;

namespace ChatSystem.Controllers
{
    public partial class UserController : Controller
    {
        #region Modal Popups
        /// <summary>
        /// Sets the share id on one request-history row, matched by both history id and session
        /// member so only the member's own row is touched, and stamps its log date with local time.
        /// Returns "0" after saving, and an empty string if anything throws, including when no row
        /// matches.
        /// </summary>
        public string share_request(int shareId, int Request_History_ID)
        {
            try
            {
                int memId = Convert.ToInt32(Session["UserId"]);
                using (ChatSystemEntites db = new ChatSystemEntites())
                {
                    var getreq = (from upReq in db.ReqDetailHist where upReq.Request_History_ID == Request_History_ID && upReq.Mem_ID == memId select upReq).FirstOrDefault<RequestDetailHistoryModel>();//get the member's request History
                    getreq.Request_Share_ID = shareId;
                    getreq.Request__Hist_Log_Date = DateTime.Now;
                    db.SaveChanges();
                }
                return "0";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Stores the new status on the member's profile row and then in session under LoginStatus.
        /// The session copy is written only after SaveChanges succeeds, so a failed save leaves it
        /// unchanged. Returns "0" on success and an empty string on any exception.
        /// </summary>
        public string ChangeloginStatus(int loginStatus)
        {
            try
            {
                int memId = Convert.ToInt32(Session["UserId"]);
                ChatSystemEntites db = new ChatSystemEntites();
                var member = (from mem in db.UserProfile where mem.Mem_ID == memId select mem).FirstOrDefault<UserProfileModel>();
                member.Mem_Login_Status = loginStatus;
                db.SaveChanges();
                Session["LoginStatus"] = loginStatus;
                return "0";
            }
            catch
            {
                return "";
            }
        }
        #endregion

        //request_status
        public ActionResult request_status()
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            int Albumecount = 0;
            int totalpages = 0;

            // Paging defaults to page 1, ten rows per page and status 0; each can be overridden
            // from the query string.
            int pageSize = 10;
            int Page = 1;
            int status = 0;
            // Convert.ToInt32 throws on a non-numeric value, and this action has no try block, so
            // such a query string fails the whole request.
            if (Request.QueryString["page"] != null)
            {
                Page = Convert.ToInt32(Request.QueryString["page"]);
            }
            if (Request.QueryString["pageSize"] != null)
            {
                pageSize = Convert.ToInt32(Request.QueryString["pageSize"]);
            }
            if (Request.QueryString["status"] != null)
            {
                status = Convert.ToInt32(Request.QueryString["status"]);
            }
            List<RequestDetailViewModel> rm = new List<RequestDetailViewModel>();
            using (new ChatSystemEntites())
            {
                // The repository returns one page of rows, and each row carries the total match
                // count in its count field, so the total is read from the first row.
                rm = new RequestRepository()._getPersonalServicesById(memId, Page, pageSize, status, "");
                Albumecount = rm.Count > 0 ? rm[0].count : 0;
                // Ceiling division: 23 rows with pageSize 10 gives 2 + 1 = 3 pages, 20 rows gives
                // 2, and no rows gives 0. A pageSize of 0 throws DivideByZeroException here.
                totalpages = (Albumecount / pageSize) + (Albumecount % pageSize > 0 ? 1 : 0);
            }
            ViewBag.totalPost = Albumecount;
            ViewBag.totalpages = totalpages;
            ViewBag.CurrentPage = Page;
            ViewBag.pageSize = pageSize;
            // prevPage and nextPage are passed unclamped, so page 1 yields 0 and the last page
            // yields one past totalpages.
            ViewBag.prevPage = Page - 1;
            ViewBag.nextPage = Page + 1;
            return PartialView(rm);
        }

        #region Notification Controller
        //Load Notifications
        public ActionResult notifications()
        {
            try
            {
                int Notificationcount = 0;
                int totalpages = 0;

                int pageSize = 10;
                int Page = 1;
                if (Request.QueryString["pageSize"] != null)
                {
                    pageSize = Convert.ToInt32(Request.QueryString["pageSize"]);
                }
                if (Request.QueryString["page"] != null)
                {
                    Page = Convert.ToInt32(Request.QueryString["page"]);
                }
                using (ChatSystemEntites db = new ChatSystemEntites())
                {
                    int memId = Convert.ToInt32(Session["UserId"]);

                    // Uses the same paging contract as request_status: one page of notifications,
                    // with the total count on each row.
                    List<RequestNotificationViewModel> reqNoti = new RequestRepository()._getRequestNotification(memId, Page, pageSize);

                    if (reqNoti.Count() == 0)
                    {
                        Notificationcount = 0;
                    }
                    else
                    {
                        Notificationcount = reqNoti[0].count;
                    }
                    totalpages = (Notificationcount / pageSize) + (Notificationcount % pageSize > 0 ? 1 : 0);
                    ViewBag.totalPost = Notificationcount;
                    ViewBag.totalpages = totalpages;
                    ViewBag.CurrentPage = Page;
                    ViewBag.pageSize = pageSize;
                    ViewBag.prevPage = Page - 1;
                    ViewBag.nextPage = Page + 1;
                    return PartialView(reqNoti);
                }

            }
            catch
            {
                // Any failure, such as a bad query value or a zero pageSize, falls back to the
                // full view with no model instead of the partial.
                return View();
            }
        }

        public string getNotificationCount()
        {
            try
            {
                RequestRepository rr = new RequestRepository();
                int mem_id = Convert.ToInt32(Session["UserId"]);
                // Any failure returns "0", so an error looks the same as having no unread
                // notifications.
                int count = rr._getRequestUnreadNotification(mem_id);
                return count.ToString();
            }
            catch
            {
                return "0";
            }
        }
        #endregion

        #region Gallery
        //remove Mem album and photo.
        public string removeMemAlbumById(int albumeId)
        {
            try
            {
                PhotoGalleryRepository gallery = new PhotoGalleryRepository();
                int memId = Convert.ToInt32(Session["UserID"]);
                // Checks that the album belongs to the session member before anything is deleted.
                // An album id outside the member's list returns "0" with no files touched.
                if (!gallery.getMemAlbum(memId).Any(a => a.id == albumeId))
                {
                    return "0";
                }

                List<FileDataMemberViewModel> vm = gallery.getMemPhotosById(memId, albumeId, "");

                // Deletes each photo's file under the gallery-photo folder first, skipping files
                // already missing, and removes the album record only afterwards. If a delete
                // throws partway, the record stays and "0" is returned.
                for (int i = 0; i < vm.Count(); i++)
                {
                    string path = "~/Content/images/gallery-photo/" + vm[i].photo_path;
                    if (System.IO.File.Exists(Server.MapPath(path)))
                    {
                        System.IO.File.Delete(Server.MapPath(path));
                    }

                }
                gallery.removeMemAlbumById(albumeId);
                return "1";
            }
            catch
            {
                return "0";
            }
        }
        #endregion

        #region Friend Check
        public string friendProfile(int frndid, string frndimg, string frndname)
        {
            try
            {
                // Keeps the friend's id, image and name in session exactly as sent, with no lookup
                // or check. Returns "1", or "0" if the session write throws.
                Session["FriendId"] = frndid;
                Session["FriendImg"] = frndimg;
                Session["FriendName"] = frndname;

                return "1";
            }
            catch
            {

                return "0";
            }

        }
        #endregion

        #region ManageProfiles
        #region Business
        public PartialViewResult _Business()
        {
            try
            {
                int mem_id = Convert.ToInt32(Session["UserID"]);
                using (ChatSystemEntites db = new ChatSystemEntites())
                {

                    // Renders the session member's service-provider record as a partial view; null
                    // is returned if the lookup throws.
                    ViewModels.ServiceProviderViewModel service_pro = new ServiceProviderRepository().getServiceProviderByMemId(mem_id, "");
                    return PartialView(service_pro);
                }
            }
            catch
            {
                return null;
            }
        }
        #endregion
        #region Operations
        [HttpPost]
        public ActionResult BecomeServiceProvider(int ServiceProvider_ID, string ServiceProvider_Name, string ServiceProvider_Address, int Mem_CountryID, int Mem_StateID, int Mem_CityID, string ServiceProvider_Zip, string ServiceProvider_Tel, string ServiceProvider_Fax,
            int Mem_IndustryId, int BusTypeId, int CommunityId, string ServiceProvider_Email, string ServiceProvider_UserName, string ServiceProvider_Password = "")
        {
            try
            {
                int Mem_ID = Convert.ToInt32(Session["UserID"]);
                // The repository creates or updates the record for the session member and returns
                // its id.
                var serviceProviderId = new ServiceProviderRepository().addServiceProvider(Mem_ID, ServiceProvider_ID, ServiceProvider_Name, ServiceProvider_Address, Mem_CountryID, Mem_StateID, Mem_CityID, ServiceProvider_Zip, ServiceProvider_Tel, ServiceProvider_Fax,
                Mem_IndustryId, BusTypeId, CommunityId, ServiceProvider_Email, ServiceProvider_UserName, ServiceProvider_Password);

                // A ServiceProvider_ID of 0 marks a new registration. Only then, and only with a
                // positive returned id, is the registration mail sent and the browser redirected
                // by script to the business tab of the edit page. Every other outcome returns JSON
                // whose success_status is the returned id.
                if (serviceProviderId > 0 && ServiceProvider_ID == 0)
                {
                    Mailer m = new Mailer();
                    string sendmail;
                    sendmail = m.ServiceProvider_Registration(ServiceProvider_Email, ServiceProvider_UserName, ServiceProvider_Password);
                    // The mailer returns "y" on success; any other result is embedded in the
                    // message shown to the member.
                    if (sendmail == "y")
                    {
                        TempData["BecomeServiceProvider"] = "Thankyou For Join Us as a Service Provider!";
                    }
                    else
                    {
                        TempData["BecomeServiceProvider"] = "Thankyou For Join Us as a Service Provider. But Mail has not sent you please contact on support(" + sendmail + ")!";
                    }
                    return JavaScript("window.location = '/User/Edit?name=business'");
                }
                return Json(new { success_status = serviceProviderId });
            }
            catch (Exception ex)
            {
                // On failure, success_status holds the exception message instead of an id.
                return Json(new { success_status = ex.Message }); //failed
            }
        }
        #endregion
        #endregion

        #region Services Controller(Cancel,DateandTime)

        public string cancel_request(int Request_History_ID)
        {
            try
            {
                int memId = Convert.ToInt32(Session["UserId"]);
                // Cancels only when the request's owner, looked up by history id, is the session
                // member; otherwise returns "0" with nothing changed.
                if (new RequestRepository().getRequestMemId(Request_History_ID) != memId)
                {
                    return "0";
                }
                var result = new Add_Modify_Repository().cancelServiceRequestById(Request_History_ID);
                // The repository's result string is passed back unchanged, and an exception
                // returns its message.
                return result;
            }
            catch (Exception ex)
            {

                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the partial view with no model and no data loading.
        /// </summary>
        public ActionResult order_history()
        {
            return PartialView();
        }

        public ActionResult order_detail(int id)
        {
            return View();
        }
        #endregion
    }
}
