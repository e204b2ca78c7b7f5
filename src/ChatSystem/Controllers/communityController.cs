/*
 * Serves the community, group and topic pages of the site, returning full views, partial views,
 * JSON or bare strings. Actions that act for the signed-in member read Session["UserID"] and pass
 * it, with the request values, to a fresh Community_Repository. Every list action derives page
 * counts the same way, from a total carried on the first returned row. makeSessionForGroup stores
 * the chosen group in session, and _view_group_topics, _get_services_list and uploadGroupImage
 * read or update that state, so it must run before them for group-scoped results.
 */
using ActPal.Repository.Community;
using ViewModels;
using DBConnection;
using Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Drawing.Imaging;
using System.Dynamic;
using ActPal.Repository.Member;

namespace ChatSystem.Controllers
{
    /// <summary>
    /// Holds no fields, so no state is shared between actions except session and TempData. A
    /// missing UserID becomes member 0, because Convert.ToInt32 turns a null object into 0.
    /// </summary>
    public class communityController : Controller
    {
        // GET: community
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult groups()
        {
            return View();
        }

        public string _add_new_community(int id, int Mem_IndustryId, int BusTypeId, string communityName)
        {            
            // A value of -1 for either dropdown, or an empty name, rejects the request and returns
            // the string "-1" without touching the repository. The id is passed through as given.
            if (Mem_IndustryId != -1 && BusTypeId != -1 && communityName != "")
            {
                int memberId = Convert.ToInt32(Session["UserID"]);
                string result = new Community_Repository().addMemCommunity(id, Mem_IndustryId, BusTypeId, communityName, memberId);
                return result;
            }
            return "-1";
        }

        public ActionResult _view_member_communities(int page = 1, int pageSize= 10, string requestKey="")
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            
            // requestKey is forwarded unchanged as the search text for the member's own
            // communities.
            List<BusinessCommunityViewModel> communities = new Community_Repository().getMemberCommunities(memberId, page, pageSize, requestKey);            
            if (communities.Count == 0)
            {
                ViewBag.TotalRows = 0;
            }
            else
            {
                // The total row count comes from the Count field of the first returned row, not
                // from the list length. An empty result sets the total to 0.
                ViewBag.TotalRows = communities[0].Count;
            }
            ViewBag.PageSize = pageSize;
            ViewBag.CurrentPage = page;
            // The page count is a ceiling division. For 23 rows and pageSize 10 this gives 23/10 =
            // 2 plus 1 for the remainder 3, so 3 pages. For 20 rows it gives 2 plus 0. A pageSize
            // of 0 throws DivideByZeroException, because the dynamic ViewBag values are divided as
            // integers at run time.
            ViewBag.Totalpages = ViewBag.TotalRows / pageSize + ((ViewBag.TotalRows % pageSize) > 0 ? 1 : 0);            
            
            return PartialView(communities);
        }

        public string _add_new_groups(int groupId, int memComm, string groupName)
        {
            // Only the community selection and the name are checked. groupId is sent on to the
            // repository as given, and rejected input returns "-1".
            if (memComm != -1 && groupName != "")
            {
                int memberId = Convert.ToInt32(Session["UserID"]);
                string result = new Community_Repository()._add_new_groups(groupId, memComm, groupName, memberId);
                return result;
            }
            return "-1";
        }

        public ActionResult _view_communities_groups(int commId=0, int page=1, int pageSize = 10, string keyword = "", int fav = 0)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);

            // commId 0 and fav 0 are the defaults sent when the caller gives no filter. The paging
            // that follows matches _view_member_communities.
            List<GroupViewModel> groups = new Community_Repository().getMemberGroups( commId, memberId, page, pageSize, keyword, fav);
            if (groups.Count == 0)
            {
                ViewBag.TotalRows = 0;
            }
            else
            {
                ViewBag.TotalRows = groups[0].Count;
            }
            ViewBag.PageSize = pageSize;
            ViewBag.CurrentPage = page;
            ViewBag.Totalpages = ViewBag.TotalRows / pageSize + ((ViewBag.TotalRows % pageSize) > 0 ? 1 : 0);

            return PartialView(groups);
        }

        public string _add_Group_Member(int memId, int groupId, int status=4)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            // Sends both the acting member from session and the target member memId. When the
            // caller gives no status, 4 is used.
            string result = new Community_Repository()._add_Group_Member(memberId, memId, groupId, status);
            return result;
        }
        
        public ActionResult favourite_groups()
        {
            return View();
        }

        public string getNewInvitionCountByMemId()
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            // Returns the repository's string result for the current member as it stands.
            string result = new Community_Repository().getNewInvitionCountByMemId(memberId);
            return result;
        }

        public string memGroupStatusUpdate(int Status, int groupId, int GrMemId)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            string result = new Community_Repository().memGroupStatusUpdate(memberId, Status, groupId, GrMemId);
            return result;
        }
        public JsonResult getAllMemberForGroup(string keyword="", int groupId =0)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            Community_Repository groupObj = new Community_Repository();
            // Without JsonRequestBehavior.AllowGet, MVC refuses to return JSON to a GET request,
            // so this lets the member search be called by GET.
            return Json(groupObj.getAllMemberForGroup(groupId, memberId, keyword),JsonRequestBehavior.AllowGet );
        }

        public ActionResult group_profile(int grId = 0)
        {            
            // grId goes to the view through ViewBag only. A redirect here without a query string
            // gives 0.
            ViewBag.grId = grId;
            return View(); 
        }

        public ActionResult add_group_topic()
        {
            return View();
        }

        public ActionResult _add_group_topic()
        {
            return PartialView();
        }


        [HttpPost]
        public ActionResult _addGroupTopic(int topicId, int grId, string topicName, string description, HttpPostedFileBase[] TopicImages = null, HttpPostedFileBase[] TopicVideos = null, HttpPostedFileBase[] TopicDocument = null)
        {
            try
            {
                int memberId = Convert.ToInt32(Session["UserID"]);
                // Line breaks in the description become <br> before saving. A null description
                // throws here, and the catch below turns that into the message.
                int newtopicid = new Community_Repository()._addGroupTopic(topicId, memberId, grId, topicName, description.Replace("\n","<br>"));
                // Media is uploaded only after the repository returns a positive topic id, since
                // each upload is keyed to that id.
                if (newtopicid > 0)
                {
                    GroupTopicMediaUpload mediaObj = new GroupTopicMediaUpload();
                    // A file input left empty binds as an array whose first element is null.
                    // Checking element 0 skips such arrays, and each media kind goes up under its
                    // own tag: "img", "vid" or "Doc".
                    if (TopicImages != null && TopicImages.Length > 0 && TopicImages[0] != null)
                    {
                        mediaObj.uploadTopicMedia(memberId, newtopicid, TopicImages, "img");
                    }
                    if (TopicVideos != null && TopicVideos.Length > 0 && TopicVideos[0] != null)
                    {
                        mediaObj.uploadTopicMedia(memberId, newtopicid, TopicVideos, "vid");
                    }
                    if (TopicDocument != null && TopicDocument.Length > 0 && TopicDocument[0] != null)
                    {
                        mediaObj.uploadTopicMedia(memberId, newtopicid, TopicDocument, "Doc");
                    }
                }
                // TempData keeps the message across the redirect, so group_profile can show it on
                // the next request.
                TempData["msg"] = newtopicid > 0 ? "Topic Add Successfully!" : "Topic not added!";
            }
            catch (Exception ex)
            {
                // Any exception, from the repository or from an upload, ends up as its message
                // text and still leads to the same redirect.
                TempData["msg"] = ex.Message;
            }
            return Redirect("~/community/group_profile");
        }

        [HttpPost]
        public ActionResult _addExperienceTopic(int topicId, int grId, int ServiceCat, int serviceId, string OfferServOnKey, string description)
        {
            try
            {
                int memberId = Convert.ToInt32(Session["UserID"]);                
                // Takes the same newline-to-<br> step as group topics. OfferServOnKey is not
                // passed to the repository.
                int newtopicid = new Community_Repository()._addExperienceTopic(topicId, memberId, grId, ServiceCat, serviceId, description.Replace("\n", "<br>"));                
                TempData["msg"] = newtopicid > 0 ? "Topic Add Successfully!" : "Topic not added!";
            }
            catch (Exception ex)
            {
                TempData["msg"] = ex.Message;
            }
            // CatId is added to the redirect so that Services_Experience, whose catId is
            // non-nullable, gets a value. MVC matches the parameter name without regard to case.
            return Redirect("~/community/Services_Experience?CatId="+ ServiceCat);
        }


        public string _updateGroupTopic(int topicId, string topicName, string description)
        {

            int memberId = Convert.ToInt32(Session["UserID"]);
            // Edits go through the same _addGroupTopic call with an existing topicId and group 0.
            // The returned id is sent back as a string.
            string newtopicid = new Community_Repository()._addGroupTopic(topicId, memberId, 0, topicName, description.Replace("\n", "<br>")).ToString();
            
            return newtopicid;
        }

        public ActionResult _view_group_topics(int grId=0, int page = 1, int pageSize = 10, string keyword = "")
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            // A non-zero groupId in session replaces the grId from the request. So after
            // makeSessionForGroup, the session group wins over the query value.
            if (Convert.ToInt32(Session["groupId"]) != 0)
            {
                grId = Convert.ToInt32(Session["groupId"]);
            }

            List<GroupTopicDiscussionViewModel> groupTopics = new Community_Repository().getAllGroupTopicsById( memberId,grId,  page, pageSize, keyword);
            if (groupTopics.Count == 0)
            {
                ViewBag.TotalRows = 0;
            }
            else
            {
                ViewBag.TotalRows = groupTopics[0].Count;
            }
            ViewBag.PageSize = pageSize;
            ViewBag.CurrentPage = page;
            ViewBag.Totalpages = ViewBag.TotalRows / pageSize + ((ViewBag.TotalRows % pageSize) > 0 ? 1 : 0);

            return PartialView(groupTopics);
        }

        /// <summary>
        /// Stores the group's member id, id, image and name for later requests. It always returns
        /// true.
        /// </summary>
        public bool makeSessionForGroup(int groupMemId, int groupId, string groupImg, string groupName)
        {            
            Session["groupMemId"] = groupMemId;
            Session["groupId"] = groupId;
            Session["groupImg"] = groupImg;
            Session["groupName"] = groupName;
            return true;
        }

        public ActionResult group_topic_detail(int topicId = 0)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);

            ViewBag.grTopicId = topicId;            
            
            Community_Repository groupObj = new Community_Repository();
            // The view's model is whatever getTopicDetailsById returns for this member and topic.
            // The id is also put in ViewBag for the view's own calls.
            return View(groupObj.getTopicDetailsById(memberId, topicId));
        }

        public ActionResult _getGroupTopicMedia(int grTopicId=0)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);

            ViewBag.grTopicId = grTopicId;
            
            Community_Repository groupObj = new Community_Repository();
            return PartialView(groupObj.getTopicMediaById(memberId, grTopicId));
        }

        public ActionResult _groupTopicsComments(int grTopicId = 0, int topicType = 0, int MemId = 0)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            ViewBag.grTopicId = grTopicId;
            ViewBag.topicType = topicType;
            ViewBag.OwnerId = MemId;
            
            Community_Repository groupObj = new Community_Repository();
            // This is the same repository method that _addRemGroupTopicLike calls with an empty
            // mode. Here the "totCount" mode fills ViewBag.TotalLike.
            ViewBag.TotalLike = groupObj.getGroupsTopicLikeCount(grTopicId, memberId, "totCount", topicType);
            // Calls the share method with shareStatus 0 and stores its result as
            // ViewBag.ShareStatus for the partial view.
            ViewBag.ShareStatus = groupObj._updateShareGroupTopicStatsu(grTopicId, 0, memberId, topicType);
            
            // The comments are fetched with 1 as the second argument and the topicType taken from
            // the request.
            return PartialView(groupObj.getGroupsTopicComments(grTopicId, 1,topicType));
        }

        public string _addRemGroupTopicLike(int topicId, int TopicCat)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            // Returns the repository's string for this topic, member and topic category with the
            // mode left empty.
            return new Community_Repository().getGroupsTopicLikeCount(topicId, memberId, "", TopicCat);
        }
        public string _updateShareGroupTopicStatsu(int topicId, int shareStatus, int topicType)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            return new Community_Repository()._updateShareGroupTopicStatsu(topicId, shareStatus, memberId, topicType);
        }


        public ActionResult _group_Members(int groupId=0)
        {
            Community_Repository groupObj = new Community_Repository();
            // The list depends only on groupId and not on the session member. The default 0 is
            // passed through as it is.
            return PartialView( groupObj.getGroupMemberList(groupId));
        }

        [HttpPost]
        public string _addFavouriteGroup(int groupId)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            // Only POST reaches this action, because of the HttpPost attribute.
            return new Community_Repository()._addFavouriteGroup(memberId, groupId);
        }

        public string _updateGroupStatus(int groupId, int status)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            return new Community_Repository()._updateGroupStatus(memberId, groupId, status);
        }
        public string _updateMemCommunityStatus(int CommId, int status)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            return new Community_Repository()._updateMemCommunityStatus(memberId, CommId, status);
        }
        [HttpPost]
        public ActionResult fileUploadInComment(int topicId)
        {
            // Files are read from Request.Files instead of being bound to parameters. A request
            // without files gets a JSON message in place of an error.
            if (Request.Files.Count > 0)
            {
                try
                {
                    //  Get all files from Request object  
                    HttpFileCollectionBase files = Request.Files;

                    GroupTopicMediaUpload uploadObj = new GroupTopicMediaUpload();
                    // The collection is copied into an array because uploadTopicCommentMedia takes
                    // HttpPostedFileBase[]. The order follows the request's file order.
                    HttpPostedFileBase[] uploadedfile = new HttpPostedFileBase[files.Count];
                    for (int i = 0; i < files.Count; i++)
                    {
                        uploadedfile[i] = files[i];
                    }
                    string response = uploadObj.uploadTopicCommentMedia(topicId, uploadedfile);                  
                    return Json(response);
                }
                catch (Exception ex)
                {
                    // Failures come back as JSON holding the exception message, so the client gets
                    // a normal response, not an error status.
                    return Json(ex.Message);
                }
            }
            else
            {
                return Json("No file Found!");
            }
        }

        public ActionResult Services_Experience(int catId)
        {
            ViewBag.CatId = catId;
            return View();
        }

        public ActionResult add_experience_topic(int CatId=0)
        {
            ViewBag.CatId = CatId;
            return PartialView();
        }

        public ActionResult _get_services_list(int catId, int page=1, int pageSize=10, string keyword="")
        {
            ViewBag.CatId = catId;
            int memberId = Convert.ToInt32(Session["UserID"]);
            // The group id comes from session, not from the request, and is 0 when
            // makeSessionForGroup has not run.
            int grId = Convert.ToInt32(Session["groupId"]);
            List<GroupTopicDiscussionViewModel> expExperiences = new Community_Repository().getAllExpTopicsById(catId, memberId, grId, page, pageSize, keyword);
            if (expExperiences.Count == 0)
            {
                ViewBag.TotalRows = 0;
            }
            else
            {
                // The total and page count work the same way as in _view_member_communities.
                ViewBag.TotalRows = expExperiences[0].Count;
            }
            ViewBag.PageSize = pageSize;
            ViewBag.CurrentPage = page;
            ViewBag.Totalpages = ViewBag.TotalRows / pageSize + ((ViewBag.TotalRows % pageSize) > 0 ? 1 : 0);
            return PartialView(expExperiences);
        }

        public ActionResult uploadGroupImage(int GroupId, string currImage, HttpPostedFileBase GroupImg)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            GroupTopicMediaUpload uploadObj = new GroupTopicMediaUpload();
            string newpath = uploadObj.uploadGroupImage(memberId, GroupId, currImage, GroupImg);
            // "-1" marks a failed upload. Only a real path replaces the session image, so the
            // previous image stays in place otherwise.
            if (newpath != "-1")
            {
                Session["groupImg"] = newpath;
            }
            // The redirect carries no grId, so group_profile gets 0 and depends on session values
            // for the group.
            return Redirect("~/community/group_profile");
        }

        public ActionResult group_experience_detail(int topicId = -1)
        {
            int memberId = Convert.ToInt32(Session["UserID"]);
            ViewBag.grTopicId = topicId;
            Community_Repository groupObj = new Community_Repository();
            // The default topicId of -1 is passed to the repository when the request gives none.
            return View(groupObj.getExperienceTopicDetail(memberId, topicId));
        }

        public ActionResult _add_community()
        {
            return PartialView();
        }

    }
}
