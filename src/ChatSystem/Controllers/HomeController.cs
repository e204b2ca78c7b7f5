/*
 * Serves the site's public pages and the partial views and AJAX endpoints around requests. These
 * cover paged request feeds and filtered searches, submitting a request into history under a
 * generated number, toggling likes, rating with a stored average, comments, and managing photos,
 * movies and documents. Most actions read the member id from the session with Convert.ToInt32, so
 * a missing session value becomes 0. Data goes through RequestRepository, Add_Modify_Repository or
 * a ChatSystemEntites context opened inside the action. List actions share one paging pattern
 * built from page and pageSize query values and passed on through ViewBag, while the
 * string-returning endpoints answer "1" or a value on success and "0" or an exception message
 * otherwise.
 */
using ActPal.Repository.Requests;
using DBConnection;
using Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using ViewModels;
using System.Xml;
using System.Globalization;

namespace ChatSystem.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Formatted once, when the controller instance is built, as day/month/year. It is used as
        /// the date of new likes and ratings, and _request_comments overwrites it with a longer
        /// format for that instance.
        /// </summary>
        string currDate = DateTime.Now.ToString("dd/MM/yyyy");

        /// <summary>
        /// All three routes, including the empty path, land on this action, so the site root and
        /// Home/Index render the same view.
        /// </summary>
        [Route("index"), Route("Home/Index"), Route("")]
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Builds the paged request feed: page, pageSize and requestKey come from the query string,
        /// with defaults of page 1, 10 rows and no keyword.
        /// </summary>
        public ActionResult Home()
        {
            // With no one logged in the session value is null and Convert.ToInt32 turns it into 0.
            int userId = Convert.ToInt32(Session["UserId"]);

            int count = 0;
            int totalPost = 0;
            int totalPages = 0;
            int pageSize = 10;
            int currentPage = 1;
            string keyWord = "";

            //getting page number.

            if (Request.QueryString["page"] != null)
            { currentPage = Convert.ToInt32(Request.QueryString["page"]); }

            if (Request.QueryString["pageSize"] != null)
            { pageSize = Convert.ToInt32(Request.QueryString["pageSize"]); }

            if (Request.QueryString["requestKey"] != null)
            {
                keyWord = Request.QueryString["requestKey"];
            }

            List<RequestDetailViewModel> requests = new List<RequestDetailViewModel>();
            using (ChatSystemEntites entities = new ChatSystemEntites())
            {

                //for friend request check
                int friendRequestCount = (from frCount in entities.FreindRequest where frCount.Mem_id1 == userId || frCount.Mem_id2 == userId select frCount).Count();

                //for my public request and friend request.
                RequestRepository reqRep = new RequestRepository();
                // Anonymous visitors get only public requests matching the keyword; page and
                // pageSize are not passed on in this branch.
                if (Session["UserID"] == null)
                {
                    RequestRepository reqPub = new RequestRepository();

                    requests = reqPub._public_request(keyWord);

                    if (requests.Count() == 0) { count = 0; }
                    else {
                        // The total across all pages travels on the first returned row's count
                        // field; an empty list means a total of 0.
                        count = requests[0].count;
                    }
                }
                else if (friendRequestCount == 0)
                {
                    // Logged-in members get their own public requests and their friends' requests
                    // for the chosen page, with the last argument passed as 0.
                    requests = reqRep._my_public_and_Friends_Request(keyWord, userId, currentPage, pageSize, 0);
                    if (requests.Count() == 0) { count = 0; }
                    else {
                        count = requests[0].count;
                    }
                }
                else
                {
                    requests = reqRep._my_public_and_Friends_Request(keyWord, userId, currentPage, pageSize, 0);
                    if (requests.Count() == 0) { count = 0; }
                    else {
                        count = requests[0].count;
                    }
                }

                totalPost = count;
                // Ceiling division: 25 posts with pageSize 10 gives 2 + 1 = 3 pages, while exactly
                // 20 gives 2 pages.
                totalPages = totalPost / pageSize + ((totalPost % pageSize) > 0 ? 1 : 0);
            }

            ViewBag.totalPost = count;
            ViewBag.totalpages = totalPages;
            ViewBag.CurrentPage = currentPage;
            ViewBag.pageSize = pageSize;
            // Neighbouring page numbers are not clamped: page 1 yields prevPage 0, and the last
            // page yields a nextPage one past totalpages.
            ViewBag.prevPage = currentPage - 1;
            ViewBag.nextPage = currentPage + 1;
            return View(requests);
        }

        /// <summary>
        /// serviceId is accepted but not used; the partial renders with no model.
        /// </summary>
        public ActionResult _view_product_detail(int serviceId)
        {

            return PartialView();
        }

        public ActionResult _view_services_detail(int serviceId)
        {
            Add_Modify_Repository repository = new Add_Modify_Repository();
            // Fetches the service detail with a fixed first argument of 2 and an empty third
            // argument; the travel action below passes 3 instead.
            return PartialView(repository._GetServiceDetailById(2, serviceId, ""));
        }

        public ActionResult _view_travels_detail(int serviceId)
        {
            Add_Modify_Repository repository = new Add_Modify_Repository();
            return PartialView(repository._GetTravelDetailById(3, serviceId, ""));
        }

        public ActionResult About()
        {
            ViewBag.Title = "About Us";
            return View();
        }
        /// <summary>
        /// Same paging as Home, but the keyword comes from optionKey and the list comes from
        /// _getAllServicesDetail for the current member.
        /// </summary>
        public ActionResult Request_search()
        {

            int userId = Convert.ToInt32(Session["UserId"]);

            int count = 0;
            int totalPost = 0;
            int totalPages = 0;
            int pageSize = 10;
            int currentPage = 1;
            string keyWord = "";

            //getting page number.

            if (Request.QueryString["page"] != null)
            { currentPage = Convert.ToInt32(Request.QueryString["page"]); }

            if (Request.QueryString["optionKey"] != null)
            {
                keyWord = Request.QueryString["optionKey"];
                // The keyword is remembered in the session because _RequestOptionList reads it
                // from there. A search without optionKey clears it, so later filtering then runs
                // with no keyword.
                Session["optionKey"] = keyWord;
            }
            else
            {
                Session["optionKey"] = null;
            }

            if (Request.QueryString["pageSize"] != null)
            { pageSize = Convert.ToInt32(Request.QueryString["pageSize"]); }

            List<RequestDetailViewModel> requests = new List<RequestDetailViewModel>();
            using (ChatSystemEntites entities = new ChatSystemEntites())
            {
                //for my public request and friend request.
                RequestRepository reqRep = new RequestRepository();

                requests = reqRep._getAllServicesDetail(userId, keyWord, currentPage, pageSize);

                if (requests.Count() == 0)
                {
                    count = 0;
                }
                else
                {
                    count = requests[0].count;
                }

                totalPost = count;
                totalPages = totalPost / pageSize + ((totalPost % pageSize) > 0 ? 1 : 0);
            }

            ViewBag.totalPost = count;
            ViewBag.totalpages = totalPages;
            ViewBag.CurrentPage = currentPage;
            ViewBag.pageSize = pageSize;
            ViewBag.prevPage = currentPage - 1;
            ViewBag.nextPage = currentPage + 1;
            return PartialView(requests);
        }

        /// <summary>
        /// Applies location, date and party-size filters on top of the keyword stored by
        /// Request_search. The paging and count logic match the other list actions.
        /// </summary>
        public ActionResult _RequestOptionList(string Mem_CountryID = "", string Mem_StateID = "", string Mem_CityID = "",
                                                string fromDate = "", string toDate = "", string adult = "", string children = "")
        {

            int userId = Convert.ToInt32(Session["UserId"]);

            int count = 0;
            int totalPost = 0;
            int totalPages = 0;
            int pageSize = 10;
            int currentPage = 1;
            string keyWord = "";

            DateTime from = new DateTime();
            DateTime to = new DateTime();

            //getting page number.

            if (Request.QueryString["page"] != null)
            { currentPage = Convert.ToInt32(Request.QueryString["page"]); }

            if (Session["optionKey"] != null)
            {
                keyWord = Session["optionKey"].ToString();
            }

            // fromDate must match dd/MM/yyyy exactly, so "05/03/2018" becomes 5 March 2018; any
            // other form throws FormatException, which this action does not catch. An empty value
            // falls back to 1 January 2017 as the lower bound.
            if (fromDate != "")
            {
                from = DateTime.ParseExact(fromDate, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            else
            {
                from = new DateTime(2017, 1, 1);
            }

            if (toDate != "")
            {
                to = DateTime.ParseExact(toDate,"dd/MM/yyyy",CultureInfo.InvariantCulture);
            }
            else
            {
                // An empty toDate becomes 1 January 9999, which leaves the range open at the top.
                to = new DateTime(9999, 1, 1);
            }

            List<RequestDetailViewModel> requests = new List<RequestDetailViewModel>();
            using (ChatSystemEntites entities = new ChatSystemEntites())
            {

                // The dates go to the repository as strings from DateTime.ToString(), which uses
                // the current culture's format rather than dd/MM/yyyy.
                requests = new RequestRepository()._getFilteredServicesDetail(userId, keyWord, currentPage, pageSize, Mem_CountryID, Mem_StateID, Mem_CityID, from.ToString(), to.ToString(), adult, children);

                if (requests.Count() == 0)
                {
                    count = 0;
                }
                else
                {
                    count = requests[0].count;
                }

                totalPost = count;
                totalPages = totalPost / pageSize + ((totalPost % pageSize) > 0 ? 1 : 0);
            }

            ViewBag.totalPost = count;
            ViewBag.totalpages = totalPages;
            ViewBag.CurrentPage = currentPage;
            ViewBag.pageSize = pageSize;
            ViewBag.prevPage = currentPage - 1;
            ViewBag.nextPage = currentPage + 1;
            return PartialView(requests);
        }

        public ActionResult whats_new()
        {
            ViewBag.Title = "Whats New";
            return View();
        }

        [HttpGet]
        public ActionResult Contact()
        {
            ViewBag.Message = "Contact Us";
            return View();
        }


        [HttpPost]
        public ActionResult Contact(ContactUsModel conmodel)
        {

            // An invalid model re-renders the form without a model; the validation errors remain
            // available in ModelState.
            if (ModelState.IsValid)
            {

                using (ChatSystemEntites entities = new ChatSystemEntites())
                {
                    // The row is saved before the mail is sent, so an exception from the mailer
                    // surfaces after the contact entry is already stored.
                    entities.Entry(conmodel).State = EntityState.Added;
                    entities.SaveChanges();

                    // TempData survives the redirect below, so Index can show this thank-you
                    // message once.
                    TempData["contactmsg"] = string.Format("{0} ! Thank You For Contact Us. We Will catch you soon.", conmodel.Person_Name);

                    Mailer mailer = new Mailer();

                    mailer.ContactUS(conmodel);

                    return RedirectToAction("Index");
                }

            }
            return View();


        }

        public ActionResult Policy()
        {
            ViewBag.Message = "Privacy Policy";
            return View();
        }

        public ActionResult Support()
        {
            return View();
        }
        public ActionResult ComingSoon()
        {
            return View();
        }

        /// <summary>
        /// Records a page visit for the option given in the query string and returns the form
        /// partial with an empty list as its model.
        /// </summary>
        public ActionResult request_form()
        {

            // Missing query values convert to 0, and any optionId below 1 redirects to Index
            // before a visit is logged; non-numeric text throws.
            int optionId = Convert.ToInt32(Request.QueryString["optionId"]);
            int catId = Convert.ToInt32(Request.QueryString["catId"]);
            ViewBag.catId = catId;
            ViewBag.serviceId = optionId;

            List<RequestDetailViewModel> requestDetails = new List<RequestDetailViewModel>();

            if (optionId < 1)
            {
                return RedirectToAction("Index");
            }

            RequestRepository _request = new RequestRepository();

            // The location text may be null when the lookup fails, and it is stored as is.
            string ipAddressRes = get_ipAddress();
            string ipDetails = IPRequestHelper(ipAddressRes);
            int userId = Convert.ToInt32(Session["UserID"]);

            // Anonymous visits are recorded with member id 0.
            if (Session["UserID"] == null)
            {
                _request.addVisitorDetail(0, optionId, ipDetails, ipAddressRes);
            }
            else
            {
                _request.addVisitorDetail(userId, optionId, ipDetails, ipAddressRes);
            }

            return PartialView(requestDetails);
        }

        /// <summary>
        /// Adds a history entry for the given request detail on behalf of the logged-in member and
        /// returns the generated request number. It returns "0" when the model is invalid or the
        /// repository check gives anything other than 0, and the exception message on failure.
        /// </summary>
        public string sumbitRequest(int reqDetailId)
        {
            try
            {
                string insertedVal = "0";
                int userId = Convert.ToInt32(Session["UserId"]);
                int isSamememId = new RequestRepository()._isSame_ServiceProvider(reqDetailId, userId);
                if (ModelState.IsValid && isSamememId == 0)
                {
                    using (ChatSystemEntites entities = new ChatSystemEntites())
                    {
                        int maxNum = 0;
                        // The newest history row by Request_History_Date supplies the base: its
                        // Request_History_ID plus one becomes the sequence. An empty table leaves
                        // the sequence at 0.
                        RequestDetailHistoryModel reqHist = (from reqH in entities.ReqDetailHist select reqH).Select(reqHis => reqHis).OrderByDescending(u => u.Request_History_Date).FirstOrDefault();
                        if (reqHist == null)
                        {
                            maxNum = 0;
                        }
                        else
                        {
                            maxNum = reqHist.Request_History_ID + 1;
                        }

                        string requestNum = "0";
                        // Builds "RN", then the two-digit year and month, then the sequence
                        // zero-padded to six digits. With maxNum 42 the suffix is "000042", and
                        // with no history the suffix is "000001". A sequence of 100000 or more is
                        // appended unpadded, so 1234567 adds seven digits.
                        if (maxNum == 0) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "000001"; }
                        else if (maxNum < 10) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "00000" + maxNum; }
                        else if (maxNum < 100) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "0000" + maxNum; }
                        else if (maxNum < 1000) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "000" + maxNum; }
                        else if (maxNum < 10000) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "00" + maxNum; }
                        else if (maxNum < 100000) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "0" + maxNum; }
                        else { requestNum = "RN" + DateTime.Now.ToString("yyMM") + maxNum; }

                        // The repository stores the new entry with the generated number and the
                        // member who submitted it.
                        new Add_Modify_Repository()._addRequestHistDetail(reqDetailId, requestNum, userId);
                        insertedVal = requestNum;
                    }
                    return insertedVal;
                }
                else
                {
                    return "0";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// NonAction keeps MVC from routing a URL here, so only code can call it. The member id
        /// comes from the caller instead of the session; otherwise the steps and return values
        /// match sumbitRequest.
        /// </summary>
        [NonAction]
        public string sumbitRequestOnLoginReg(int reqDetailId, int MemId)
        {
            try
            {
                string insertedVal = "0";
                int isSamememId = new RequestRepository()._isSame_ServiceProvider(reqDetailId, MemId);
                if (ModelState.IsValid && isSamememId == 0)
                {
                    using (ChatSystemEntites entities = new ChatSystemEntites())
                    {
                        int userId = MemId;
                        int maxNum = 0;
                        RequestDetailHistoryModel reqHist = (from reqH in entities.ReqDetailHist select reqH).Select(reqHis => reqHis).OrderByDescending(u => u.Request_History_Date).FirstOrDefault();
                        if (reqHist == null)
                        {
                            maxNum = 0;
                        }
                        else
                        {
                            maxNum = reqHist.Request_History_ID + 1;
                        }

                        string requestNum = "0";
                        if (maxNum == 0) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "000001"; }
                        else if (maxNum < 10) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "00000" + maxNum; }
                        else if (maxNum < 100) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "0000" + maxNum; }
                        else if (maxNum < 1000) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "000" + maxNum; }
                        else if (maxNum < 10000) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "00" + maxNum; }
                        else if (maxNum < 100000) { requestNum = "RN" + DateTime.Now.ToString("yyMM") + "0" + maxNum; }
                        else { requestNum = "RN" + DateTime.Now.ToString("yyMM") + maxNum; }

                        new Add_Modify_Repository()._addRequestHistDetail(reqDetailId, requestNum, userId);
                        insertedVal = requestNum;
                    }
                    return insertedVal;
                }
                else
                {
                    return "0";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// Toggles the current member's like on a history entry and returns the number of active
        /// likes as text.
        /// </summary>
        public string likeCount(int Request_History_ID)
        {
            try
            {
                int likeCount = 0;
                if (ModelState.IsValid)
                {
                    using (ChatSystemEntites entities = new ChatSystemEntites())
                    {
                        int userId = Convert.ToInt32(Session["UserId"]);
                        // An id of 0 skips all database work and returns "0".
                        if (Request_History_ID != 0)
                        {
                            //for add like.
                            if ((from c in entities.RequestDetailLike.Where(u => u.Request_LikeBy == userId && u.Request_History_ID == Request_History_ID) select c).Count() == 0)
                            {
                                RequestDetailLikeModel newLike = new RequestDetailLikeModel();
                                newLike.Request_History_ID = Request_History_ID;
                                newLike.Request_Like_Date = currDate;
                                newLike.Request_LikeBy = userId;
                                newLike.Request_Like_Status = 1;

                                entities.Entry(newLike).State = EntityState.Added;

                                entities.SaveChanges();
                            }
                            else
                            {
                                RequestDetailLikeModel updLike = entities.RequestDetailLike.Where(like => ((like.Request_History_ID == Request_History_ID) && (like.Request_LikeBy == userId))).First();
                                if (updLike.Request_Like_Status != 2)
                                {
                                    updLike.Request_Like_Status = 2;
                                }
                                else
                                {
                                    updLike.Request_Like_Status = 1;
                                }
                                entities.SaveChanges();
                            }

                            // Only rows with status 1 are counted, so toggled-off likes stay in
                            // the table but are not included.
                            likeCount = (from c in entities.RequestDetailLike.Where(u => u.Request_History_ID == Request_History_ID && u.Request_Like_Status == 1) select c).Count();

                        }
                    }
                }
                return likeCount.ToString();
            }
            catch (Exception)
            {
                // Any failure also returns "0", which looks the same as zero likes to the caller.
                return "0";
            }

        }

        //for rating
        public string RatingCount(int Request_History_ID, int ratingPoint)
        {
            // Stores one rating per member per history entry and overwrites it on a repeat. The
            // average over all ratings is then written to the history row's Rating and returned.
            // For example, ratings 4 and 5 average 4.5, and if the second member changes 5 to 3
            // the result becomes 3.5.
            try
            {
                double Rating = 0;
                double countRating = 0;
                if (ModelState.IsValid)
                {
                    using (ChatSystemEntites entities = new ChatSystemEntites())
                    {
                        int userId = Convert.ToInt32(Session["UserId"]);
                        if (Request_History_ID != 0)
                        {
                            //for add rating.
                            if ((from c in entities.ratingPoint.Where(rate => rate.Request_Rating_By == userId && rate.Request_History_ID == Request_History_ID) select c).Count() == 0)
                            {
                                RequestDetailRatingModel newRating = new RequestDetailRatingModel();
                                newRating.Request_History_ID = Request_History_ID;
                                newRating.Request_Rating_Date = currDate;
                                newRating.Request_Rating_By = userId;
                                newRating.Request_Rating = ratingPoint;

                                entities.Entry(newRating).State = EntityState.Added;

                                entities.SaveChanges();
                            }
                            else
                            {
                                RequestDetailRatingModel updReating = entities.ratingPoint.Where(rate => ((rate.Request_Rating_By == userId) && (rate.Request_History_ID == Request_History_ID))).First();
                                updReating.Request_Rating = ratingPoint;

                                entities.SaveChanges();
                            }

                            // The sum and count are read after SaveChanges, so they include the
                            // rating just written and the count is at least 1.
                            Rating = (from c in entities.ratingPoint.Where(rate => rate.Request_History_ID == Request_History_ID) select c.Request_Rating).Sum();
                            countRating = (from c in entities.ratingPoint.Where(rate => rate.Request_History_ID == Request_History_ID) select c.Request_Rating).Count();

                            Rating = Rating / countRating;

                            // First() throws when no history row has this id; the catch then
                            // returns "0" after the rating row has already been saved.
                            RequestDetailHistoryModel updRateVal = entities.ReqDetailHist.Where(reqH => (reqH.Request_History_ID == Request_History_ID)).First();
                            updRateVal.Rating = Rating;

                            entities.SaveChanges();

                        }
                    }
                }
                // The average is formatted with the current culture, so the decimal separator
                // follows the server settings.
                return Rating.ToString();
            }
            catch (Exception)
            {
                return "0";
            }

        }

        //end of rating

        public ActionResult request_status()
        {

            // Shows one request's status, identified by req_id in the query string (0 when
            // absent). The same context is used to mark a linked notification.
            int req_id = Convert.ToInt32(Request.QueryString["req_id"]);

            int userId = Convert.ToInt32(Session["UserID"]);
            using (ChatSystemEntites entities = new ChatSystemEntites())
            {

                List<RequestDetailViewModel> requests = new List<RequestDetailViewModel>();

                RequestRepository _reqRepo = new RequestRepository();
                string ipAddressRes = get_ipAddress();
                string ipDetails = IPRequestHelper(ipAddressRes);

                // Both branches load the request the same way. The visit is logged only when a row
                // exists, under member id 0 for anonymous viewers.
                if (Session["UserID"] == null)
                {
                    requests = _reqRepo._get_request_status_by_id(req_id, userId);

                    //for visitor count.
                    if (requests.Count() > 0)
                    {
                        _reqRepo.addVisitorDetail(0, requests[0].Request_Details_ID, ipDetails, ipAddressRes);
                    }
                }
                else
                {
                    //for request details.
                    requests = _reqRepo._get_request_status_by_id(req_id, userId);
                    //for visitor count.
                    if (requests.Count() > 0)
                    {
                        _reqRepo.addVisitorDetail(userId, requests[0].Request_Details_ID, ipDetails, ipAddressRes);
                    }
                }

                // With no matching request, the view still gets zero values for share status,
                // category and service id.
                if (requests.Count() > 0)
                {
                    ViewBag.shareStatus = requests[0].Request_Shared_ID;
                    ViewBag.catId = requests[0].Service_Category_Id;
                    ViewBag.serviceId = requests[0].Request_Details_ID;
                }
                else
                {
                    ViewBag.shareStatus = 0;
                    ViewBag.catId = 0;
                    ViewBag.serviceId = 0;
                }

                // When opened from a notification, logId names the notification row, which is
                // updated to status 2 and saved. An unknown id is ignored.
                if (Request.QueryString["logId"] != null)
                {
                    int logId = Convert.ToInt32(Request.QueryString["logId"]);
                    NotificationsModel notiStatus = (from log in entities.Notification where log.Request_History_Log_ID == logId select log).FirstOrDefault();
                    if (notiStatus != null)
                    {
                        notiStatus.Request_History_Log_Status = 2;

                        entities.SaveChanges();
                    }
                }

                return PartialView(requests);
            }
        }

        /// <summary>
        /// Prefers the X-Forwarded-For header, which can hold a comma-separated chain of addresses
        /// behind proxies. It falls back to the direct connection address.
        /// </summary>
        public string get_ipAddress()
        {

            string ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            if (string.IsNullOrEmpty(ip))
            {
                ip = Request.ServerVariables["REMOTE_ADDR"];

            }
            return ip;

        }

        /// <summary>
        /// Asks an external IP-lookup service for XML about the address. It joins the text of child
        /// nodes 1, 4 and 5 of the first query element with ", ".
        /// </summary>
        public string IPRequestHelper(string ipAddress)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://ip-api.com/xml/" + ipAddress);

                var response = (HttpWebResponse)request.GetResponse();
                var xmlData = "";
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    xmlData = sr.ReadToEnd();
                }

                string returnIpDetails;

                XmlDocument xd = new XmlDocument();
                // Clearing XmlResolver stops LoadXml from fetching any external DTD or entity that
                // the response might reference.
                xd.XmlResolver = null;
                xd.LoadXml(xmlData);

                XmlNodeList callElementCollection = xd.GetElementsByTagName("query");
                // The nodes are chosen by position, not name, so a change in element order in the
                // response changes which values are joined. Missing nodes throw, and the catch
                // returns null.
                returnIpDetails = callElementCollection.Item(0).ChildNodes[1].InnerText + ", " + callElementCollection.Item(0).ChildNodes[4].InnerText + ", " + callElementCollection.Item(0).ChildNodes[5].InnerText;

                return returnIpDetails;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Works in two modes. With a non-zero reqHId and a non-blank comment, it first saves the
        /// comment; otherwise it reads the thread id from req_id in the query string. Either way it
        /// then renders that thread's comments newest first.
        /// </summary>
        public ActionResult _request_comments(string comment = "", int reqHId = 0)
        {

            try
            {
                RequestDetailCommentModel reqComm = new RequestDetailCommentModel();

                int reqHisId = 0;

                using (ChatSystemEntites entities = new ChatSystemEntites())
                {


                    if (reqHId != 0 && comment.Trim() != "")
                    {
                        //for adding comments
                        reqComm.Request_History_ID = reqHId;
                        reqComm.Request_Comment_Desc = comment;
                        // Visitors without a session are stored as commenter 0, which the visitor
                        // query below depends on.
                        if (Session["UserID"] != null)
                        {
                            reqComm.Request_CommentedBy = Convert.ToInt32(Session["UserID"]);
                        }
                        else
                        {
                            reqComm.Request_CommentedBy = 0;
                        }
                        // Replaces the instance's day/month/year date with a weekday, month, day,
                        // year and time string for the comment timestamp.
                        currDate = DateTime.Now.ToString("ddd, MMM dd, yyyy HH:mm");
                        reqComm.Request_Comment_Date = currDate;

                        entities.comments.Add(reqComm);

                        entities.SaveChanges();
                    }
                    else
                    {
                        reqHisId = Convert.ToInt32(Request.QueryString["req_id"]);
                    }

                    // After a post, reqHisId is still 0, so the list falls back to the thread just
                    // posted to.
                    if (reqHisId == 0)
                    {
                        reqHisId = reqHId;
                    }
                }
                //for getting comments
                ChatSystemEntites commentEntities = new ChatSystemEntites();

                // Comments are read through a second context, after the first one has been
                // disposed.
                List<RequestCommentViewModel> reqComments = new List<RequestCommentViewModel>();
                //for request comment of user type.
                List<RequestCommentViewModel> userComments = (from comm in commentEntities.comments
                                                              join mem in commentEntities.UserProfile on comm.Request_CommentedBy equals mem.Mem_ID
                                                              where comm.Request_History_ID == reqHisId
                                                              select new RequestCommentViewModel()
                                                              {
                                                                  Request_Comment_ID = comm.Request_Comment_ID,
                                                                  Request_Comment_Desc = comm.Request_Comment_Desc,
                                                                  Request_History_ID = comm.Request_History_ID,
                                                                  Mem_Name = mem.Mem_Name + " " + mem.Mem_LName,
                                                                  Mem_photo = mem.Mem_photo,
                                                                  Request_Comment_Date = comm.Request_Comment_Date
                                                              }).ToList();
                //for request comment of visitor type.
                List<RequestCommentViewModel> visitorComments = (from comm in commentEntities.comments
                                                              where comm.Request_History_ID == reqHisId && comm.Request_CommentedBy==0
                                                              select new RequestCommentViewModel()
                                                              {
                                                                  Request_Comment_ID = comm.Request_Comment_ID,
                                                                  Request_Comment_Desc = comm.Request_Comment_Desc,
                                                                  Request_History_ID = comm.Request_History_ID,
                                                                  Mem_Name = "Unknow User",
                                                                  Mem_photo = "/Content/images/default-profile.png",
                                                                  Request_Comment_Date = comm.Request_Comment_Date
                                                              }).ToList();

                // Member comments come from an inner join on UserProfile, so only commenters with
                // a profile appear there. Visitor comments (id 0) get a placeholder name and the
                // default profile image. The merged list is ordered by descending comment id.
                reqComments = userComments.Union(visitorComments).OrderByDescending(u => u.Request_Comment_ID).ToList();

                return PartialView(reqComments);
            }
            catch
            {
                // Any exception, including a null comment reaching Trim, renders the partial
                // without a model.
                return PartialView();
            }

        }

        /// <summary>
        /// Lists a request's photos newest first, together with the request's member and the
        /// viewer's id for the view.
        /// </summary>
        public ActionResult _request_photos()
        {
            try
            {
                int reqId = 0;
                RequestRepository reqRep = new RequestRepository();
                // A missing req_id converts to 0 and skips the member lookup, but the photo query
                // still runs with id 0; non-numeric text throws and ends in the empty partial
                // below.
                if (Convert.ToInt32(Request.QueryString["req_id"]) > 0)
                {
                    reqId = Convert.ToInt32(Request.QueryString["req_id"]);
                    ViewBag.reqMem = reqRep.getRequestMemId(reqId);
                    ViewBag.req_id = reqId;
                }
                else
                {
                    ViewBag.req_id = 0;
                }

                ViewBag.userId = Convert.ToInt32(Session["UserID"]);

                List<RequestFileDataViewModel> getPhotos = reqRep.getRequestPhotoById(reqId);
                return PartialView(getPhotos.ToList().OrderByDescending(u => u.date));
            }
            catch
            {

            }



            return PartialView();
        }

        /// <summary>
        /// Lists the logged-in member's documents, filtered by keyword and Doctype and paged like
        /// the request lists.
        /// </summary>
        public ActionResult _user_documents()
        {
            try
            {

                int totalPost = 0;
                int totalDocPage = 0;
                int pageSize = 10;
                int currentPage = 1;
                string searchKey = "";
                int docType = 0;

                //getting page number.

                if (Request.QueryString["page"] != null)
                { currentPage = Convert.ToInt32(Request.QueryString["page"]); }

                if (Request.QueryString["pageSize"] != null)
                { pageSize = Convert.ToInt32(Request.QueryString["pageSize"]); }

                if (Request.QueryString["keyword"] != null)
                { searchKey = Request.QueryString["keyword"]; }

                if (Request.QueryString["Doctype"] != null)
                { docType = Convert.ToInt32(Request.QueryString["Doctype"]); }

                RequestRepository reqRep = new RequestRepository();

                int userId = Convert.ToInt32(Session["UserID"]);
                ViewBag.userId = userId;

                ViewBag.docSearch = searchKey;
                ViewBag.docId = docType;

                List<RequestFileDataViewModel> getDocs = reqRep.getRequestDocById(userId, 0, searchKey, docType, currentPage, pageSize);

                // Unlike the request lists, the total comes from a separate count call with the
                // same filters, not from the first row.
                totalPost = reqRep.getDocumentCount(userId, 0, searchKey, docType);

                ViewBag.totalPost = totalPost;

                // 0 documents gives 0 pages, and 11 documents with pageSize 10 gives 2 pages.
                totalDocPage = totalPost / pageSize + ((totalPost % pageSize) > 0 ? 1 : 0);

                ViewBag.totalpages = totalDocPage;
                ViewBag.CurrentPage = currentPage;
                ViewBag.pageSize = pageSize;
                ViewBag.prevPage = currentPage - 1;
                ViewBag.nextPage = currentPage + 1;

                // The repository has already paged the documents, so this sort reorders only the
                // rows on the current page.
                return PartialView(getDocs.ToList().OrderByDescending(u => u.date));
            }
            catch
            {

            }



            return PartialView();
        }

        /// <summary>
        /// Saves a PNG sent as a base64 data URI into request_photos and registers it against the
        /// request id. It returns "1" or the exception message.
        /// </summary>
        public string saveReqClickImg(string imgSrc, string reqId)
        {
            try
            {

                string fileName;

                int userId = Convert.ToInt32(Session["UserID"]);

                Random rand = new Random();

                // Only the exact PNG data-URI prefix is removed; any other prefix leaves text that
                // makes FromBase64String throw.
                var binData = Convert.FromBase64String(imgSrc.Replace("data:image/png;base64,", ""));

                // The name is the timestamp's digits, an underscore, a random number from 1 to
                // 999998 and the user id run together. For example, random 1234 and user 7 give
                // "_12347.png" at the end.
                fileName = DateTime.Now.ToString("yyyy/MM/d HH:mm:ss").Replace("/", "").Replace(" ", "").Replace(":", "").Replace("PM", "") + "_" + rand.Next(1, 999999) + userId + ".png";

                // The image is first written to gallery-photo and then moved, so the final folder
                // only receives complete files.
                FileStream outfile = new FileStream(Server.MapPath("/Content/images/gallery-photo/") + "/" + fileName, FileMode.OpenOrCreate, FileAccess.Write);

                BinaryWriter writer = new BinaryWriter(outfile);
                writer.Write(binData);
                writer.Flush();
                writer.Close();
                outfile.Close();

                // GetFiles uses the file name as its search pattern to find the file just written.
                // File.Move throws if a file with that name already exists in request_photos.
                System.IO.File.Move(Directory.GetFiles(Server.MapPath("/Content/images/gallery-photo/") + "/", fileName)[0], Server.MapPath("/Content/images/request_photos/" + fileName));

                RequestRepository reqRep = new RequestRepository();

                // reqId is parsed only after the move, so a non-numeric value fails with the image
                // file already in request_photos.
                reqRep.add_request_photo(fileName, Convert.ToInt32(reqId));

                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Removes the photo record for the current member, then deletes the file if it exists.
        /// </summary>
        public string removeReqPhotosById(int photoId, string fileName)
        {
            try
            {
                RequestRepository reqRep = new RequestRepository();

                reqRep.removeReqPhotosById(photoId, Convert.ToInt32(Session["UserID"]));

                // Path.GetFileName drops any folders in the posted name, so only a file directly
                // inside request_photos can be deleted.
                fileName = "~/Content/images/request_photos/" + Path.GetFileName(fileName);

                if (System.IO.File.Exists(Server.MapPath(fileName)))
                {
                    System.IO.File.Delete(Server.MapPath(fileName));
                }

                return "1";
            }
            catch (Exception ex)
            {

                return ex.Message;
            }
        }

        /// <summary>
        /// Only the database record is removed; filePath is received but not used.
        /// </summary>
        public string removeReqDocById(int docId, string filePath)
        {
            try
            {
                RequestRepository reqRep = new RequestRepository();

                int userId = Convert.ToInt32(Session["UserID"]);

                reqRep.removeDocById(docId, userId);

                return "1";
            }
            catch (Exception ex)
            {

                return ex.Message;
            }
        }


        /// <summary>
        /// Passes the document and the current member to the repository and reports "1" unless it
        /// throws.
        /// </summary>
        public string readDocById(int docId)
        {
            try
            {
                RequestRepository reqRep = new RequestRepository();
                int userId = Convert.ToInt32(Session["UserID"]);
                reqRep.readDocById(docId, userId);
                return "1";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Same flow as _request_photos, but it reads movie entries.
        /// </summary>
        public ActionResult _request_movies()
        {
            try
            {

                int reqId = 0;
                RequestRepository reqRep = new RequestRepository();
                if (Convert.ToInt32(Request.QueryString["req_id"]) > 0)
                {
                    reqId = Convert.ToInt32(Request.QueryString["req_id"]);
                    ViewBag.reqMem = reqRep.getRequestMemId(reqId);
                    ViewBag.req_id = reqId;
                }
                else
                {
                    ViewBag.req_id = 0;
                }

                ViewBag.userId = Convert.ToInt32(Session["UserID"]);

                List<RequestFileDataViewModel> getMovies = reqRep.getRequestMovieById(reqId);
                return PartialView(getMovies.ToList().OrderByDescending(u => u.date));
            }
            catch
            {

            }



            return PartialView();
        }

        /// <summary>
        /// Mirrors removeReqPhotosById for the request_videos folder.
        /// </summary>
        public string removeReqMovieById(int movieId, string fileName)
        {
            try
            {
                RequestRepository reqRep = new RequestRepository();

                reqRep.removeReqMovieById(movieId, Convert.ToInt32(Session["UserID"]));

                fileName = "~/Content/videos/request_videos/" + Path.GetFileName(fileName);

                if (System.IO.File.Exists(Server.MapPath(fileName)))
                {
                    System.IO.File.Delete(Server.MapPath(fileName));
                }

                return "1";
            }
            catch (Exception ex)
            {

                return ex.Message;
            }
        }

        public ActionResult profile()
        {

            return View();

        }

        /// <summary>
        /// Shares a document owned by the current member with the member given by sharewith. Any
        /// failure returns "0" without a message.
        /// </summary>
        public string shareDocWithFriends(int sharewith, int docId)
        {
            try
            {
                int userId = Convert.ToInt32(Session["UserID"]);
                RequestRepository reqRep = new RequestRepository();

                reqRep.shareDocWithFriends(docId, userId, sharewith);
                
                return "1";
            }
            catch
            {

                return "0";
            }

        }

        public ActionResult Login()
        {
            return PartialView();
        }

        public ActionResult _my_account_dropdown()
        {

            return PartialView();
        }
    }

}
