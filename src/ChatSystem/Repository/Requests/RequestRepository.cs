using ActPal.Repository.Member;
using DBConnection;
using Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using ViewModels;

namespace ActPal.Repository.Requests
{
    /// <summary>Offers, members' requests, their notifications, visits, photos, movies and documents.</summary>
    public class RequestRepository
    {
        /// <summary>
        /// Indexed by docType. Index 0 is never read because docType 0 means every type. Extensions
        /// are split on spaces and compared exactly, dot included, with Doc_Type, and an index past
        /// the end throws.
        /// </summary>
        static readonly string[] docTypes = { "", ".png .jpg .jpeg .bmp", ".doc .docx .rtf .txt .pdf", ".xls .xlsx", ".ppt .pptx .vsdx", ".mp3 .wav" };

        internal static bool has(string text, string key)
        {
            // Null text and key count as empty, and an empty key matches everything. The match
            // ignores case.
            return (text ?? "").IndexOf(key ?? "", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static DateTime date(string text, DateTime none)
        {
            DateTime d;
            // Day-first dd/MM/yyyy is tried before the server culture, so "03/04/..." is always 3
            // April. Null or unreadable text gives none.
            return DateTime.TryParseExact(text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d) || DateTime.TryParse(text, out d) ? d : none;
        }

        static List<int> friendIds(int memId)
        {
            return new UserRepository().getFriendsList(memId, "").Select(f => f.Mem_ID).ToList();
        }

        static bool visible(RequestDetailHistoryModel h, int memId, List<int> friends)
        {
            // Share 1 is public and 2 is friends only. The owner always sees his own; any other
            // share value is owner only.
            return h.Request_Share_ID == 1 || h.Mem_ID == memId || (h.Request_Share_ID == 2 && friends.Contains(h.Mem_ID));
        }

        internal static RequestDetailViewModel view(RequestDetailModel d)
        {
            return new RequestDetailViewModel
            {
                Request_Details_ID = d.Request_Details_ID,
                Service_Category_Id = d.Service_Category_Id,
                Request_Title = d.Request_Title,
                Request_Desc = d.Request_Desc,
                Request_Location = d.Request_Location,
                Request_From_Date = d.Request_From_Date,
                Request_To_Date = d.Request_To_Date,
                Request_Adults = d.Request_Adults,
                Request_Children = d.Request_Children
            };
        }

        static RequestDetailViewModel view(RequestDetailModel d, RequestDetailHistoryModel h, UserProfileModel m)
        {
            RequestDetailViewModel v = view(d);
            v.Request_History_ID = h.Request_History_ID;
            v.Request_Number = h.Request_Number;
            v.Request_History_Date = h.Request_History_Date;
            v.Request_Status = h.Request_Status;
            v.Request_Shared_ID = h.Request_Share_ID;
            v.Rating = h.Rating;
            v.Mem_ID = h.Mem_ID;
            v.Mem_Name = m.Mem_Name + " " + m.Mem_LName;
            return v;
        }

        /// <summary>
        /// total is counted before paging and written into every row of the page, so an empty page
        /// carries no total.
        /// </summary>
        static List<T> page<T>(List<T> rows, int skip, int take, Action<T, int> setCount)
        {
            int total = rows.Count;
            rows = rows.Skip(skip).Take(take).ToList();
            rows.ForEach(r => setCount(r, total));
            return rows;
        }

        // Requests that pass filter and match key, newest first, one page.
        static List<RequestDetailViewModel> requests(Func<RequestDetailHistoryModel, bool> filter, string key, int skip, int take)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // AsEnumerable loads the history table, and both joins run in memory because
                // filter and view are C# code. History rows without a detail or profile row are
                // dropped.
                var rows = (from h in db.ReqDetailHist.AsEnumerable()
                            join d in db.RequestDetail on h.Request_Details_ID equals d.Request_Details_ID
                            join m in db.UserProfile on h.Mem_ID equals m.Mem_ID
                            where filter(h) && (has(d.Request_Title, key) || has(h.Request_Number, key))
                            orderby h.Request_History_Date descending
                            select view(d, h, m)).ToList();
                // Likes are counted only for the rows on this page, and only likes with status 1.
                rows = page(rows, skip, take, (r, n) => r.count = n);
                foreach (RequestDetailViewModel r in rows)
                {
                    r.likeCount = db.RequestDetailLike.Count(l => l.Request_History_ID == r.Request_History_ID && l.Request_Like_Status == 1);
                }
                return rows;
            }
        }

        // Open offers that pass filter and match key, one page.
        static List<RequestDetailViewModel> offers(Func<RequestDetailModel, bool> filter, string key, int currentPage, int pageSize)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Only offers with Request_Status 1 are listed. The key is tried on title,
                // description and location.
                var rows = db.RequestDetail.AsEnumerable()
                    .Where(d => d.Request_Status == 1 && filter(d) && (has(d.Request_Title, key) || has(d.Request_Desc, key) || has(d.Request_Location, key)))
                    .Select(d => view(d)).ToList();
                // currentPage is 1-based.
                return page(rows, (currentPage - 1) * pageSize, pageSize, (r, n) => r.count = n);
            }
        }

        public List<RequestDetailViewModel> _public_request(string keyWord)
        {
            // skip 0 and take int.MaxValue return every match unpaged.
            return requests(h => h.Request_Share_ID == 1, keyWord, 0, int.MaxValue);
        }

        public List<RequestDetailViewModel> _my_public_and_Friends_Request(string keyWord, int memId, int currentPage, int pageSize, int status)
        {
            List<int> friends = friendIds(memId);
            // The member's own requests pass whatever their share; friends' pass unless shared as
            // 3. status 0 means any status.
            return requests(h => (h.Mem_ID == memId || (friends.Contains(h.Mem_ID) && h.Request_Share_ID != 3)) && (status == 0 || h.Request_Status == status),
                keyWord, (currentPage - 1) * pageSize, pageSize);
        }

        public List<RequestDetailViewModel> _Friends_Request(string keyWord, int friendId, int memId)
        {
            List<int> friends = friendIds(memId);
            return requests(h => h.Mem_ID == friendId && visible(h, memId, friends), keyWord, 0, int.MaxValue);
        }

        public List<RequestDetailViewModel> _get_request_status_by_id(int reqId, int memId)
        {
            List<int> friends = friendIds(memId);
            // take 1 with the visibility test: an empty list when the request is missing or hidden
            // from memId.
            return requests(h => h.Request_History_ID == reqId && visible(h, memId, friends), "", 0, 1);
        }

        /// <summary>The member's requests; status 0 means all but cancelled.</summary>
        public List<RequestDetailViewModel> _getPersonalServicesById(int memId, int currentPage, int pageSize, int status, string keyWord)
        {
            // status 0 lists everything except status 5.
            return requests(h => h.Mem_ID == memId && (status == 0 ? h.Request_Status != 5 : h.Request_Status == status),
                keyWord, (currentPage - 1) * pageSize, pageSize);
        }

        public List<RequestDetailViewModel> _completed_close_requests(string keyWord, int memId, int skip, int pageSize)
        {
            // skip is a row count, not a page number.
            return requests(h => h.Mem_ID == memId && (h.Request_Status == 3 || h.Request_Status == 4), keyWord, skip, pageSize);
        }

        public List<RequestDetailViewModel> _getAllServicesDetail(int memId, string keyWord, int currentPage, int pageSize)
        {
            return offers(d => true, keyWord, currentPage, pageSize);
        }

        public List<RequestDetailViewModel> _getFilteredServicesDetail(int memId, string keyWord, int currentPage, int pageSize, string countryId, string stateId,
            string cityId, string fromDate, string toDate, string adult, string children)
        {
            int country, state, city, adults, kids;
            // A failed parse leaves 0, which turns that filter off. Adults and children then match
            // any count of at least 0.
            int.TryParse(countryId, out country);
            int.TryParse(stateId, out state);
            int.TryParse(cityId, out city);
            int.TryParse(adult, out adults);
            int.TryParse(children, out kids);
            // A missing bound is open: MinValue and MaxValue keep every date.
            DateTime from = date(fromDate, DateTime.MinValue);
            DateTime to = date(toDate, DateTime.MaxValue);
            // An offer is kept when its date range overlaps from..to, not only when it lies inside
            // it.
            return offers(d => (country == 0 || d.Mem_CountryID == country) && (state == 0 || d.Mem_StateID == state) && (city == 0 || d.Mem_CityID == city)
                && d.Request_From_Date <= to && d.Request_To_Date >= from && d.Request_Adults >= adults && d.Request_Children >= kids, keyWord, currentPage, pageSize);
        }

        /// <summary>1 when the member provides the offer himself.</summary>
        public int _isSame_ServiceProvider(int reqDetailId, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Counts matching rows: 0 when the offer is someone else's.
                return db.RequestDetail.Count(d => d.Request_Details_ID == reqDetailId && d.Mem_ID == memId);
            }
        }

        public List<RequestNotificationViewModel> _getRequestNotification(int memId, int currentPage, int pageSize)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Newest first by log id. Status 1 is what _getRequestUnreadNotification counts as
                // unread.
                var rows = db.Notification.Where(n => n.Mem_ID == memId).OrderByDescending(n => n.Request_History_Log_ID)
                    .Select(n => new RequestNotificationViewModel
                    {
                        Request_History_Log_ID = n.Request_History_Log_ID,
                        Request_History_ID = n.Request_History_ID,
                        Request_History_Log_Desc = n.Request_History_Log_Desc,
                        Request_History_Log_Date = n.Request_History_Log_Date,
                        Request_History_Log_Status = n.Request_History_Log_Status
                    }).ToList();
                return page(rows, (currentPage - 1) * pageSize, pageSize, (r, n) => r.count = n);
            }
        }

        public int _getRequestUnreadNotification(int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.Notification.Count(n => n.Mem_ID == memId && n.Request_History_Log_Status == 1);
            }
        }

        /// <summary>
        /// Each add opens its own context and saves at once.
        /// </summary>
        static void add<T>(Func<ChatSystemEntites, DbSet<T>> set, T row) where T : class
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                set(db).Add(row);
                db.SaveChanges();
            }
        }

        static void remove<T>(Func<ChatSystemEntites, DbSet<T>> set, Func<T, bool> which) where T : class
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                set(db).Remove(set(db).First(which));
                db.SaveChanges();
            }
        }

        public void addVisitorDetail(int memId, int reqDetailId, string location, string ipAddress)
        {
            add(db => db.RequestVisitor, new RequestVisitorModel { Mem_ID = memId, Request_Details_ID = reqDetailId, Visitor_Location = location, Visitor_IP = ipAddress, Visit_Date = DateTime.Now });
        }

        public int getRequestMemId(int reqId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // 0 when no such request exists.
                return db.ReqDetailHist.Where(h => h.Request_History_ID == reqId).Select(h => h.Mem_ID).FirstOrDefault();
            }
        }

        public List<RequestFileDataViewModel> getRequestPhotoById(int reqId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.RequestPhoto.Where(p => p.Request_History_ID == reqId)
                    .Select(p => new RequestFileDataViewModel { File_ID = p.Req_Photo_ID, File_Path = "/Content/images/request_photos/" + p.Photo_Name, date = p.Photo_Date }).ToList();
            }
        }

        public void add_request_photo(string fileName, int reqId)
        {
            add(db => db.RequestPhoto, new RequestPhotoModel { Photo_Name = fileName, Request_History_ID = reqId, Photo_Date = DateTime.Now });
        }

        public void removeReqPhotosById(int photoId, int memId)
        {
            // Each tested row looks up its request's owner in a separate context. A photo on
            // another member's request makes First throw.
            remove(db => db.RequestPhoto, p => p.Req_Photo_ID == photoId && getRequestMemId(p.Request_History_ID) == memId);
        }

        public List<RequestFileDataViewModel> getRequestMovieById(int reqId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.RequestMovie.Where(m => m.Request_History_ID == reqId)
                    .Select(m => new RequestFileDataViewModel { File_ID = m.Req_Movie_ID, File_Path = "/Content/videos/request_videos/" + m.Movie_Name, File_Title = m.Movie_Title, date = m.Movie_Date }).ToList();
            }
        }

        public void add_request_movie(string fileName, int reqId, string title)
        {
            add(db => db.RequestMovie, new RequestMovieModel { Movie_Name = fileName, Request_History_ID = reqId, Movie_Title = title, Movie_Date = DateTime.Now });
        }

        public void removeReqMovieById(int movieId, int memId)
        {
            // Same owner rule as photos: the movie's request must belong to memId.
            remove(db => db.RequestMovie, m => m.Req_Movie_ID == movieId && getRequestMemId(m.Request_History_ID) == memId);
        }

        // The member's documents and those shared with him; with viewerId, the member's documents the viewer uploaded or was shared.
        static List<RequestDocumentModel> docs(int memId, int viewerId, string key, int docType)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // me is whose shares count: the viewer when given, otherwise the member.
                int me = viewerId == 0 ? memId : viewerId;
                List<int> shared = db.DocumentShare.Where(s => s.Shared_With == me).Select(s => s.Req_Doc_ID).ToList();
                return db.RequestDocument.AsEnumerable()
                    .Where(d => (viewerId == 0 ? d.Mem_ID == memId || shared.Contains(d.Req_Doc_ID) : d.Mem_ID == memId && (d.Uploaded_By == viewerId || shared.Contains(d.Req_Doc_ID)))
                        && has(d.Doc_Title, key) && (docType == 0 || docTypes[docType].Split(' ').Contains(d.Doc_Type)))
                    .OrderByDescending(d => d.Doc_Date).ToList();
            }
        }

        public List<RequestFileDataViewModel> getRequestDocById(int memId, int viewerId, string key, int docType, int currentPage, int pageSize)
        {
            // Paging runs on the same filter as getDocumentCount, so the page and the count agree.
            return docs(memId, viewerId, key, docType).Skip((currentPage - 1) * pageSize).Take(pageSize)
                .Select(d => new RequestFileDataViewModel
                {
                    File_ID = d.Req_Doc_ID,
                    File_Path = "/Content/images/Request_Document/" + d.Doc_Name,
                    File_Title = d.Doc_Title,
                    File_Type = d.Doc_Type,
                    Mem_ID = d.Mem_ID,
                    Uploaded_By = d.Uploaded_By,
                    Read_Status = d.Doc_Status,
                    date = d.Doc_Date
                }).ToList();
        }

        public int getDocumentCount(int memId, int viewerId, string key, int docType)
        {
            return docs(memId, viewerId, key, docType).Count;
        }

        public int getNewDocumentCount(int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // "New" means uploaded by someone else and still at Doc_Status 0. readDocById sets
                // it to 1.
                return db.RequestDocument.Count(d => d.Mem_ID == memId && d.Uploaded_By != memId && d.Doc_Status == 0);
            }
        }

        public void add_request_document(string fileName, string title, string extension, int uploadedBy, int memId, int status)
        {
            add(db => db.RequestDocument, new RequestDocumentModel { Doc_Name = fileName, Doc_Title = title, Doc_Type = extension, Uploaded_By = uploadedBy, Mem_ID = memId, Doc_Status = status, Doc_Date = DateTime.Now });
        }

        public void removeDocById(int docId, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The owner or the uploader may delete. The document's shares go in the same
                // SaveChanges.
                RequestDocumentModel doc = db.RequestDocument.FirstOrDefault(d => d.Req_Doc_ID == docId && (d.Mem_ID == memId || d.Uploaded_By == memId));
                if (doc != null)
                {
                    db.RequestDocument.Remove(doc);
                    db.DocumentShare.Where(s => s.Req_Doc_ID == docId).ToList().ForEach(s => db.DocumentShare.Remove(s));
                    db.SaveChanges();
                }
            }
        }

        public void readDocById(int docId, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Only the owner's copy is marked read; the uploader opening it changes nothing.
                foreach (RequestDocumentModel d in db.RequestDocument.Where(d => d.Req_Doc_ID == docId && d.Mem_ID == memId))
                {
                    d.Doc_Status = 1;
                }
                db.SaveChanges();
            }
        }

        public void shareDocWithFriends(int docId, int memId, int friendId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Only the owner can share. Nothing is added otherwise.
                if (db.RequestDocument.Any(d => d.Req_Doc_ID == docId && d.Mem_ID == memId))
                {
                    db.DocumentShare.Add(new DocumentShareModel { Req_Doc_ID = docId, Shared_By = memId, Shared_With = friendId });
                    db.SaveChanges();
                }
            }
        }
    }
}
