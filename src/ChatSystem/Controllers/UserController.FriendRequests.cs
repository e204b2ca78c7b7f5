/*
 * Handles friend-request actions for the signed-in member, whose id is read from the session, and
 * renders related partial views. SendRequest inserts a request row with status 4. If the recipient
 * has a stored SignalR connection id, it then pushes the sender's requests at that status to that
 * connection. The accept, reject and unfriend actions look up a request by key and either set
 * status 1 or delete the row. PendFriendReques lists status-4 requests addressed to the current
 * member, and achivements pages through completed requests through RequestRepository.
 */
using ChatSystem.ChatHub;
using DBConnection;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using ActPal.Repository.Requests;
using ViewModels;
using ChatSystem.Filter;
using System.Web;
using System.Data.Entity;
namespace ChatSystem.Controllers
{
    public partial class UserController : Controller
    {
        /// <summary>
        /// Records a request from the session member to member tomem and notifies the recipient
        /// live if a connection id is stored. A missing or non-numeric session id makes
        /// Convert.ToInt32 throw, and the outer catch turns that into the error reply.
        /// </summary>
        public JsonResult SendRequest(int tomem)
        {
            bool result = false;
            try
            {
                dbcontext = new ChatSystemEntites();
                // With proxy creation off, entities come back as plain instances, so objects from
                // this context can be serialized without lazy-loading proxies.
                dbcontext.Configuration.ProxyCreationEnabled = false;
                FriendRequestModel model = new FriendRequestModel();
                model.Mem_id1 = Convert.ToInt32(Convert.ToString(Session["UserID"]));
                model.Mem_id2 = tomem;
                model.RequestedDate = DateTime.Now;
                // Status 4 is the value that PendFriendReques and the push query below filter on,
                // so the new row appears there until it is accepted or removed.
                model.Status = 4;
                dbcontext.Entry(model).State = EntityState.Added;
                dbcontext.SaveChanges();

                // A null connection id means no live connection is recorded for the recipient, so
                // no push is attempted, though the request is already saved.
                string usercon = (dbcontext.UserProfile.Where(u => u.Mem_ID == tomem).Select(u => u.ConnectionID)).FirstOrDefault();
                if (usercon != null)
                {
                    int userid = Convert.ToInt32(Session["UserId"]);
                    // Only requests from this sender to this recipient are selected, so totreq
                    // counts those rows, not every request waiting for the recipient.
                    var alluserspendingreq = (from req in dbcontext.FreindRequest
                                              join user in dbcontext.UserProfile on req.Mem_id1 equals user.Mem_ID
                                              where req.Mem_id2 == tomem && req.Status == 4 && req.Mem_id1 == userid
                                              select new FriendRequestViewModel()
                                              {
                                                  RequestID = req.FriendList_Id,
                                                  Mem_ID = user.Mem_ID,
                                                  Mem_Name = user.Mem_Name + " " + user.Mem_LName,
                                                  Mem_Pic = user.Mem_photo,
                                              }).ToList();
                    int totreq = alluserspendingreq.Count();

                    // Push failures are swallowed so that a request already saved is still
                    // reported as success.
                    try
                    {
                        // Notification count update for the code
                        IHubContext hubContext = GlobalHost.ConnectionManager.GetHubContext<ChatHub.ChatHub>();
                        hubContext.Clients.Client(usercon).puchFriendRequest(alluserspendingreq, totreq);
                    }
                    catch { }
                }
                result = true;
            }
            catch
            {
                result = false;
            }
            if (!result)
            {
                // Failure is returned as a JSON string with a normal response, so the client has
                // to tell true apart from this text.
                return Json(string.Format("Opss ! Error."), JsonRequestBehavior.AllowGet);
            }
            return Json(true, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// tomem is passed to Find, so it is the request's primary key. Only the addressee
        /// (Mem_id2) may accept. Anyone else, or an unknown key, gets the error reply.
        /// </summary>
        public JsonResult AcceptRequest(int tomem)
        {
            bool result = false;
            try
            {
                int userid = Convert.ToInt32(Convert.ToString(Session["UserID"]));
                dbcontext = new ChatSystemEntites();
                dbcontext.Configuration.ProxyCreationEnabled = false;
                FriendRequestModel model = dbcontext.FreindRequest.Find(tomem);
                if (model != null && model.Mem_id2 == userid)
                {
                    model.Status = 1;
                    dbcontext.Entry(model).State = EntityState.Modified;
                    dbcontext.SaveChanges();
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            if (!result)
            {
                return Json(string.Format("Opss ! Error."), JsonRequestBehavior.AllowGet);
            }
            return Json(true, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Either party to the request may reject it. The row is then removed, so a rejected
        /// request leaves no record in FreindRequest.
        /// </summary>
        public JsonResult RejectRequest(int tomem)
        {
            bool result = false;
            try
            {
                int userid = Convert.ToInt32(Convert.ToString(Session["UserID"]));
                dbcontext = new ChatSystemEntites();
                dbcontext.Configuration.ProxyCreationEnabled = false;
                FriendRequestModel model = dbcontext.FreindRequest.Find(tomem);
                if (model != null && (model.Mem_id1 == userid || model.Mem_id2 == userid))
                {
                    model.Status = 2;
                    dbcontext.Entry(model).State = EntityState.Deleted;
                    dbcontext.SaveChanges();
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            if (!result)
            {
                return Json(string.Format("Opss ! Error."), JsonRequestBehavior.AllowGet);
            }
            return Json(true, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Behaves like RejectRequest, with the same key lookup, the same either-party check and
        /// removal of the request row.
        /// </summary>
        public JsonResult UnFriendRequest(int tomem)
        {
            bool result = false;
            try
            {
                int userid = Convert.ToInt32(Convert.ToString(Session["UserID"]));
                dbcontext = new ChatSystemEntites();
                dbcontext.Configuration.ProxyCreationEnabled = false;
                FriendRequestModel model = dbcontext.FreindRequest.Find(tomem);
                if (model != null && (model.Mem_id1 == userid || model.Mem_id2 == userid))
                {
                    model.Status = 3;
                    dbcontext.Entry(model).State = EntityState.Deleted;
                    dbcontext.SaveChanges();
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            if (!result)
            {
                return Json(string.Format("Opss ! Error."), JsonRequestBehavior.AllowGet);
            }
            return Json(true, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// ChildActionOnly means this can only be rendered from within another view, not requested
        /// by URL. The request count reaches the partial through ViewData.
        /// </summary>
        [ChildActionOnly]
        public PartialViewResult PendFriendReques()
        {
            int userid = Convert.ToInt32(Convert.ToString(Session["UserID"]));
            dbcontext = new ChatSystemEntites();
            // Joining on Mem_id1 attaches the sender's name and photo to each status-4 request
            // addressed to the current member.
            var alluserspendingreq = (from req in dbcontext.FreindRequest
                                      join user in dbcontext.UserProfile on req.Mem_id1 equals user.Mem_ID
                                      where req.Mem_id2 == userid && req.Status == 4
                                      select new FriendRequestViewModel()
                                      {
                                          RequestID = req.FriendList_Id,
                                          Mem_ID = user.Mem_ID,
                                          Mem_Name = user.Mem_Name + " " + user.Mem_LName,
                                          Mem_Pic = user.Mem_photo,
                                      }).ToList();


            ViewData["TotPenReqCount"] = alluserspendingreq.Count();
            return PartialView("_FriendRequest", alluserspendingreq);
        }

        public PartialViewResult _Chat()
        {
            return PartialView("_ChatPartial");
        }

        /// <summary>
        /// Shows one page of the member's completed or closed requests. The page number and
        /// optional requestKey come from the query string, and a non-numeric page throws uncaught.
        /// </summary>
        public ActionResult achivements()
        {
            int userid = Convert.ToInt32(Session["UserId"]);
            //Project Request
            List<RequestDetailViewModel> model = new List<RequestDetailViewModel>();
            int totalpost = 0;
            int totalpages = 0;
            int pageSize = 10;
            int currentPage = 1;
            string requestKey = "";
            if (Request.QueryString["page"] != null)
            {
                currentPage = Convert.ToInt32(Request.QueryString["page"]);
            }
            if (Request.QueryString["requestKey"] != null)
            {
                requestKey = Request.QueryString["requestKey"];
            }
            // pageIndex is a row offset: page 3 with pageSize 10 gives 20.
            int pageIndex = (pageSize * (currentPage - 1));
            using (var Rcontext = new ChatSystemEntites())
            {
                RequestRepository reposi = new RequestRepository();
                model = reposi._completed_close_requests(requestKey, userid, pageIndex, pageSize);
                // Each returned row carries the overall match count in count, so the first row
                // supplies the total, and an empty result means zero.
                if (model.Count() == 0)
                {
                    totalpost = 0;
                }
                else
                    totalpost = model[0].count;
                // Ceiling division: 25 posts give 2 full pages plus 1 for the remainder, so 3
                // pages.
                totalpages = (totalpost / pageSize) + (totalpost % pageSize > 0 ? 1 : 0);
            }
            RequestRepository _requestrepo = new RequestRepository();
            // The new-document count is fetched separately from the paged list and is passed to
            // the view on its own.
            ViewBag.newDocumentCount = _requestrepo.getNewDocumentCount(userid);
            ViewBag.totalPost = totalpost;
            ViewBag.totalpages = totalpages;
            ViewBag.CurrentPage = currentPage;
            ViewBag.pageSize = pageSize;
            // prevPage is 0 on page 1, and nextPage is not capped at totalpages, so the view
            // receives these values unbounded.
            ViewBag.prevPage = currentPage - 1;
            ViewBag.nextPage = currentPage + 1;
            return PartialView(model);

        }
    }
}
