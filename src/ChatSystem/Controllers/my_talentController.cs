/*
 * MVC controller for talent posts that serves list pages, create and update actions, post detail,
 * media, comments, likes, share status and file uploads on comments. Every action takes the user
 * id from Session["UserID"] through Convert.ToInt32, so a missing session value becomes 0. Each
 * action builds its own TalentPost_Repository, so the actions share no state beyond Session and
 * TempData. _addtalentPost stores a status message in TempData and then redirects to the Index
 * list, which is where that message can be shown.
 */
using ActPal.Repository.Member;
using ChatSystem.Filter;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ViewModels;

namespace ChatSystem.Controllers
{
    public class my_talentController : Controller
    {
        // GET: my_talent
        public ActionResult Index(int page = 1, int pageSize = 10, string requestKey="")
        {
            int userId = Convert.ToInt32(Session["UserID"]);
            // The follow argument is fixed at 1 here, while talent_post picks it from the login
            // state.
            List<TalentPostViewModel> viewModel = new TalentPost_Repository().getAllTalentPost(userId, 1, page,pageSize,requestKey);
            if (viewModel.Count == 0) { ViewBag.TotalRows = 0; } else { 
            // Each row carries the total match count in Count, so the first row is enough; an
            // empty page gives 0.
            ViewBag.TotalRows = viewModel[0].Count; }
            ViewBag.PageSize = pageSize;
            ViewBag.CurrentPage = page;
            // Rounds up: 25 rows with pageSize 10 give 25/10 = 2, and the remainder 5 adds 1, so
            // there are 3 pages. A pageSize of 0 throws DivideByZeroException.
            ViewBag.Totalpages = ViewBag.TotalRows / pageSize + (ViewBag.TotalRows % pageSize > 0 ? 1 : 0);
            return View(viewModel);
        }
        public ActionResult talent_post(int page = 1,int pageSize=10,string requestKey="")
        {
            int userId = Convert.ToInt32(Session["UserID"]);
            int follow;
            // A user id of 0 means no user is in the session, so the repository is given -1
            // instead of 0.
            if (userId == 0)
            {
                follow = -1;//Logout users
            }
            else
            {
                follow = 0; //Login Users
            }
            List<TalentPostViewModel> viewModel = new TalentPost_Repository().getAllTalentPost(userId, follow,page, pageSize, requestKey);
            if (viewModel.Count == 0) { ViewBag.TotalRows = 0; } else { 
            ViewBag.TotalRows = viewModel[0].Count; }
            ViewBag.PageSize = pageSize;
            ViewBag.CurrentPage = page;
            ViewBag.Totalpages = ViewBag.TotalRows / pageSize + (ViewBag.TotalRows % pageSize > 0 ? 1 : 0);
            return View(viewModel);
        }
        public ActionResult add_talent()
        {
            return PartialView();
        }
        public ActionResult _addtalentPost(int talentPostId, string description,HttpPostedFileBase[] TalentMedia)
        {
            try
            {
                int userId = Convert.ToInt32(Session["UserID"]);
                // Newlines become <br> before the text is stored. A null description throws here,
                // and the catch puts its message into TempData.
                string flag = new TalentPost_Repository()._addTalentPost(talentPostId, userId, description.Replace("\n", "<br>"));
                // A positive returned string is the new post id and allows the media upload. A
                // non-numeric string throws FormatException, which the catch handles.
                if (Convert.ToInt32(flag) > 0) //it means last inserted row is greater than 0 then we need to upload topic Media also.
                {
                    int postId = Convert.ToInt32(flag);
                    GroupTopicMediaUpload upload = new GroupTopicMediaUpload();
                    // Media is uploaded only when the first slot of the array holds a file.
                    if (TalentMedia[0] != null)
                    {

                        upload.uploadTalentMedia(userId, postId, TalentMedia);
                    }
                }
                // The message is set whenever nothing threw, even when the returned id is not
                // positive.
                TempData["msg"] = "Topic Add Successfully!";
            }
            catch (Exception Ex)
            {
                TempData["msg"] = Ex.Message;
            }
            return Redirect("~/my_talent/");
        }
        public string _updateTalentPost(int talentPostId, string description)
        {
            try
            {
                int userId = Convert.ToInt32(Session["UserID"]);
                TalentPost_Repository post = new TalentPost_Repository();
                string newDescription = description.Replace("\n", "<br>");
                // The same repository call as for creation is made with an existing id, and its
                // returned flag is ignored. The caller gets "1" on success or the exception text.
                post._addTalentPost(talentPostId, userId, newDescription);
                return "1";
            }
            catch(Exception X)
            {
                return X.Message;
            }
        }
        public ActionResult talent_post_detail(int pid = 0)
        {
            int userId = Convert.ToInt32(Session["UserID"]);
            TalentPost_Repository post = new TalentPost_Repository();
                return View( post.getTalentPostDetail(userId, pid));
        }
        public ActionResult _getMediaTalentPost(int talentId)
        {
            int userId = Convert.ToInt32(Session["UserID"]);
            TalentPost_Repository post = new TalentPost_Repository();
            return PartialView(post.getTalentPostMedia(userId, talentId));
        }
        public ActionResult _talentComment(int talentId,int OwnerId)
        {
            ViewBag.OwnerId = OwnerId;
            int userId = Convert.ToInt32(Session["UserID"]);
            TalentPost_Repository post = new TalentPost_Repository();
            // The same method is called by _addRemTalentPostLike, and only the third argument
            // differs: "totCount" here, an empty string there.
            ViewBag.TotalLike = post.getTalentPostLikeCount(talentId,userId,"totCount");
            // The share status shown is whatever the update method returns when it is passed
            // shareStatus 0.
            ViewBag.ShareStatus = post._updateShareTalentPostStatus(talentId, 0, userId);
            ViewBag.talentId = talentId;
            return PartialView(post._getAllTalentPostComments(talentId));
        }
        public string _addRemTalentPostLike(int talentId)
        {
            int userId = Convert.ToInt32(Session["UserID"]);
            return new TalentPost_Repository().getTalentPostLikeCount(talentId, userId,"");
        }
        public string _updateShareTalentPostStatus(int talentId,int shareStatus)
        {
            int userId = Convert.ToInt32(Session["UserID"]);
            return new TalentPost_Repository()._updateShareTalentPostStatus(talentId, shareStatus, userId);
        }
        /// <summary>
        /// This is the only action guarded by SessionExpireFilter.
        /// </summary>
        [SessionExpireFilter]
        public ActionResult fileUploadInComment(int talentId)
        {
            if (Request.Files.Count > 0)
            {
                try
                {
                    HttpFileCollectionBase files = Request.Files;
                    GroupTopicMediaUpload upload = new GroupTopicMediaUpload();
                    // The upload helper takes an array, so the request's file collection is copied
                    // into one in order.
                    HttpPostedFileBase[] arrayFiles = new HttpPostedFileBase[files.Count];
                    for (int i = 0; i < files.Count; ++i)
                    {
                        arrayFiles[i] = files[i];
                    }
                    string imgageNames = upload.uploadTalentCommentMedia(talentId, arrayFiles);
                    return Json(imgageNames);
                }
                catch (Exception X)
                {
                    // Both success and failure return a JSON string, so the client must tell them
                    // apart by content.
                    return Json(X.Message);
                }
            }
            else
            {
                return Json("No file Found!");
            }
        }

    }
}
