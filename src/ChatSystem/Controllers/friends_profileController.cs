/*
 * Renders the pages and partial views of another member's profile, chosen by Session["FriendId"],
 * passing the signed-in Session["UserID"] to repository calls that need the viewer. Index and
 * achivements read page and requestKey from the query string into instance fields. They load
 * request rows from RequestRepository and take the total from the first row's count to fill the
 * paging values in ViewBag. The other actions load friend counts, education, basic profile, photos
 * and documents. Most actions catch exceptions and return an empty view or null.
 */
using System.Web.Mvc;
using DBConnection;
using System.Linq;
using Models;
using System;
using ViewModels;
using ActPal.Repository.Member;
using ActPal.Repository.Requests;
using System.Collections.Generic;
namespace ChatSystem.Controllers
{
	
	public class friends_profileController : Controller
	{
		/// <summary>
		/// Defaults used by Index and achivements unless the query string supplies page or
		/// requestKey.
		/// </summary>
		private int pageSize = 10;
		private int page = 1;
		private string keyword = "";

		 /// <summary>
		 /// Assigned anew by the using blocks in education and friends and disposed at the end of
		 /// each block.
		 /// </summary>
		 ChatSystemEntites dbcontext;
		int totalRecords = 0; int totalPages = 0;
		public ActionResult Index()
		{
			try{
				if (Request.QueryString["page"] != null)
				{
					page = Convert.ToInt32(Request.QueryString["page"]);
				}

				if (Request.QueryString["requestKey"] != null)
				{
					keyword = Request.QueryString["requestKey"];
				}
				// Rows to skip before the current page, e.g. page 3 with size 10 skips 20.
				int skip = pageSize * (page - 1);


				int FrndUserId = 0;
				int PostOwner = 0;
				if (Session["FriendId"] != null)
				{
					FrndUserId = Convert.ToInt32(Session["FriendId"]);
					PostOwner = Convert.ToInt32(Session["UserID"]);
				}
				else
				{
					// Without a friend in session both ids stay 0 and the client is sent to the
					// site root.
					Response.Redirect("/");
				}

				RequestRepository req = new RequestRepository();
				List<RequestDetailViewModel> model = req._Friends_Request(keyword, FrndUserId, PostOwner);
				if (model.Count() == 0)
				{
					totalRecords = 0;
				}
				else
				{

					// Every row carries the same overall total in count, so only the first row is
					// read.
					totalRecords = model[0].count;
				}


				// Ceiling division: 25 records at size 10 gives 2 + 1 = 3 pages.
				totalPages = totalRecords / pageSize + (totalRecords % pageSize > 0 ? 1 : 0);
				ViewBag.totalPost = totalRecords;
				ViewBag.totalpages = totalPages;
				ViewBag.CurrentPage = page;
				ViewBag.pageSize = pageSize;
				ViewBag.prevPage = page - 1;
				ViewBag.nextPage = page + 1;

				//return to list page
				return View(model.Skip(skip).Take(pageSize));
			}catch{
				return View();
			}
		}
		public ActionResult AllFriends()
		{
			// A missing FriendId converts to 0.
			int userid = Convert.ToInt32(Session["FriendId"]);
			List<FriendRequestViewModel> list = new UserRepository().getFriendsList(userid, "");
			return PartialView(list.ToList());
		}
		public ActionResult education()
		{
			try{
				using (dbcontext = new ChatSystemEntites())
				{
					int userid = Convert.ToInt32(Session["FriendId"]);
					// Only the member's first education row is shown, or the model-less view when
					// none exists.
					Models.UserEducationModel Edu = dbcontext.UserEducation.Where(u => u.Mem_ID == userid).FirstOrDefault();
					if (Edu != null)
					{
						return PartialView(Edu);
					}
				}
			}catch (Exception)
			{
				return null;
			}
			return PartialView();
		}
		public ActionResult friends()
		{
			int userid = Convert.ToInt32(Convert.ToString(Session["FriendId"]));
			using (dbcontext = new ChatSystemEntites())
			{
				int day = DateTime.Now.Day;
				int month = DateTime.Now.Month;
				// Accepted requests (Status 1) with the member on either side, projected to the
				// other member's id; the query is deferred and runs inside both counts below.
				var allIds = dbcontext.FreindRequest.Where(p => p.Status == 1 && (p.Mem_id1 == userid || p.Mem_id2 == userid)).Select(p => p.Mem_id1 == userid ? p.Mem_id2 : p.Mem_id1);
				ViewBag.allfrnCount = allIds.Count();
				// Counts friends whose birthday falls between today and year end, e.g. on 10 March
				// it includes 10 March to 31 December but not 1 January to 9 March.
				ViewBag.commingbirthday = dbcontext.UserProfile.Where(u => allIds.Contains(u.Mem_ID) && u.Mem_ID != userid && u.Mem_DOB.HasValue == true && (u.Mem_DOB.Value.Month > month || u.Mem_DOB.Value.Month == month && u.Mem_DOB.Value.Day >= day)).Count();
			}

			return PartialView();
		}
		public ActionResult profile()
		{
			int userid = Convert.ToInt32(Session["FriendId"]);
			try{
				List<UserBasicInfoViewModel> profile = new UserRepository().getUserProfile(userid);
				return PartialView(profile);
			}catch (Exception)
			{
				return null;
			}
		}


		public ActionResult gallery()
		{
			try{

				int album_id = 0;
				PhotoGalleryRepository gallery = new PhotoGalleryRepository();
				// A missing album parameter converts to 0, so the member's photos are queried with
				// album id 0 and no album name is set.
				if (Convert.ToInt32(Request.QueryString["album"]) > 0)
				{
					album_id = Convert.ToInt32(Request.QueryString["album"]);
					ViewBag.albumName = gallery.getMemAlbumNameById(album_id);
					ViewBag.albumid = album_id;
				}
				else
				{
					ViewBag.albumid = 0;
				}
				int userId = Convert.ToInt32(Session["FriendId"]);
				var photos = gallery.getMemPhotosById(userId, album_id, "");
				return PartialView(photos.ToList().OrderByDescending(u => u.date));
			}catch
			{
				return null;
			}
		}

		public ActionResult _user_documents()
		{
			try{
				RequestRepository repo = new RequestRepository();
				int userId = Convert.ToInt32(Session["FriendId"]);
				int PostOwner = Convert.ToInt32(Session["UserID"]);
				ViewBag.userId = userId;
				int totalRecords = 0;
				int TotalPages = 0;
				int pageSize = 10;
				int pageNumber = 1;
				string searchString = "";
				int DocumentType = 0;
				if (Request.QueryString["page"] != null)
				{
					pageNumber = Convert.ToInt32(Request.QueryString["page"]);
				}
				if (Request.QueryString["pageSize"] != null)
				{
					pageSize = Convert.ToInt32(Request.QueryString["pageSize"]);
				}
				if (Request.QueryString["keyword"] != null)
				{
					searchString = Request.QueryString["keyword"];
				}
				if (Request.QueryString["Doctype"] != null)
				{
					DocumentType = Convert.ToInt32(Request.QueryString["Doctype"]);
				}
				ViewBag.docSearch = searchString;
				ViewBag.docId = DocumentType;
				// The repository pages the documents itself; the total comes from a separate count
				// with the same filters.
				var docs = repo.getRequestDocById(userId, PostOwner, searchString, DocumentType, pageNumber, pageSize);
				totalRecords = repo.getDocumentCount(userId, PostOwner, searchString, DocumentType);
				ViewBag.totalPost = totalRecords;
				TotalPages = (totalRecords / pageSize) + (totalRecords % pageSize > 0 ? 1 : 0);
				ViewBag.totalpages = TotalPages;
				ViewBag.CurrentPage = pageNumber;
				ViewBag.pageSize = pageSize;
				ViewBag.prevPage = pageNumber - 1;
				ViewBag.nextPage = pageNumber + 1;
				// Sorting newest first happens after paging, so it orders only the rows of this
				// page.
				return PartialView(docs.ToList().OrderByDescending(u => u.date));
			}catch{
			}
			return PartialView();
		}


		public ActionResult achivements()
		{
			if (Request.QueryString["page"] != null)
			{
				page = Convert.ToInt32(Request.QueryString["page"]);
			}

			if (Request.QueryString["requestKey"] != null)
			{
				keyword = Request.QueryString["requestKey"];
			}
			int skip = pageSize * (page - 1);

			int FrndUserId = Convert.ToInt32(Session["FriendId"]);

			RequestRepository req = new RequestRepository();
			// Here skip and pageSize go to the repository, so the model is returned as it comes
			// back.
			List<RequestDetailViewModel> model = req._completed_close_requests(keyword, FrndUserId, skip, pageSize);
			if (model.Count() == 0)
			{
				totalRecords = 0;
			}
			else
			{
				totalRecords = model[0].count;
			}

			ViewBag.totalPost = totalRecords;
			ViewBag.totalpages = totalRecords / pageSize + (totalRecords % pageSize > 0 ? 1 : 0);
			ViewBag.CurrentPage = page;
			ViewBag.pageSize = pageSize;
			ViewBag.prevPage = page - 1;
			ViewBag.nextPage = page + 1;
			//return to list page
			return View(model);
		}


	}
}
