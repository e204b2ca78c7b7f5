/*
 * Looks up offers and records a member's requests: creating one inserts a history row and then a
 * notification, and cancelling edits the row and adds a notification in the same context. Each
 * public call works on one ChatSystemEntites that it opens and disposes. notify saves on the
 * caller's context, so any unsaved edit the caller made is written along with the notification.
 */
using DBConnection;
using Models;
using System;
using System.Linq;
using ViewModels;

namespace ActPal.Repository.Requests
{
    /// <summary>Offer details, and creating and cancelling a member's request (each noted to the member).</summary>
    public class Add_Modify_Repository
    {
        /// <summary>
        /// h must already carry its database id, because its Request_History_ID is copied into the
        /// notification.
        /// </summary>
        static void notify(ChatSystemEntites db, RequestDetailHistoryModel h, string text)
        {
            db.Notification.Add(new NotificationsModel
            {
                Request_History_ID = h.Request_History_ID,
                Mem_ID = h.Mem_ID,
                Request_History_Log_Desc = text,
                Request_History_Log_Date = DateTime.Now,
                Request_History_Log_Status = 1
            });
            db.SaveChanges();
        }

        public RequestDetailViewModel _GetServiceDetailById(int catId, int serviceId, string keyWord)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // AsEnumerable makes the RequestRepository.view projection run in memory after the
                // filter has gone to the database; when nothing matches, the result is null.
                return db.RequestDetail.Where(d => d.Service_Category_Id == catId && d.Request_Details_ID == serviceId).AsEnumerable()
                    .Select(d => RequestRepository.view(d)).FirstOrDefault();
            }
        }

        public RequestDetailViewModel _GetTravelDetailById(int catId, int serviceId, string keyWord)
        {
            return _GetServiceDetailById(catId, serviceId, keyWord);
        }

        public void _addRequestHistDetail(int reqDetailId, string requestNum, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                RequestDetailHistoryModel h = new RequestDetailHistoryModel
                {
                    Request_Details_ID = reqDetailId,
                    Mem_ID = memId,
                    Request_Number = requestNum,
                    Request_History_Date = DateTime.Now,
                    Request_Share_ID = 1,
                    Request_Status = 1
                };
                db.ReqDetailHist.Add(h);
                // Saving before notify gives h.Request_History_ID its generated key before it is
                // copied into the notification.
                db.SaveChanges();
                // A missing offer gives a null title, which concatenates as empty text.
                string title = db.RequestDetail.Where(d => d.Request_Details_ID == reqDetailId).Select(d => d.Request_Title).FirstOrDefault();
                notify(db, h, "Your request " + requestNum + " for " + title + " has been submitted.");
            }
        }

        public string cancelServiceRequestById(int requestHistoryId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // First throws InvalidOperationException when no row has this id.
                RequestDetailHistoryModel h = db.ReqDetailHist.First(r => r.Request_History_ID == requestHistoryId);
                h.Request_Status = 5;
                // The status change is written only by the SaveChanges inside notify.
                notify(db, h, "Your request " + h.Request_Number + " has been cancelled.");
                return "1";
            }
        }
    }
}
