/*
 * Returns a page of email-confirmed users other than the session user as JSON, optionally filtered
 * by a name prefix. Each user comes with a mutual-friend count and the first request row linking
 * them to the session user. A friendship is a FreindRequest row with Status 1 in either column
 * order, so both directions are unioned. Everything is composed as one query and runs only when
 * ToList is called.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DBConnection;
using ViewModels;
using System.Data.SqlClient;
using System.Configuration;
using ActPal.Repository;
using Models;
using ChatSystem.Filter;

namespace ChatSystem.Controllers
{
    public partial class UserController : Controller
    {
        public JsonResult GetFreinds(int pageIndex, int pageSize, string tagprefix)
        {
            // Session UserID must hold an integer; a missing or non-numeric value makes the
            // conversion throw before any query is built.
            int userid = Convert.ToInt32(Convert.ToString(Session["UserID"]));
            dbcontext = new ChatSystemEntites();
            // Turns off proxy entity creation for queries run through this context.
            dbcontext.Configuration.ProxyCreationEnabled = false;
            // Ids the session user sent an accepted request to.
            var sentFriendIds = from p in dbcontext.FreindRequest
                            where p.Mem_id1 == userid && p.Status == 1

                            select p.Mem_id2;
            // Ids that sent the session user an accepted request.
            var receivedFriendIds = from p in dbcontext.FreindRequest
                       where p.Mem_id2 == userid && p.Status == 1
                       select p.Mem_id1;
           // Union drops duplicates, so a user linked both ways counts once; nothing runs against
           // the database yet.
           var allIds = sentFriendIds.Union(receivedFriendIds);

            // A whitespace-only prefix passes this check, trims to an empty string and matches
            // every name.
            if (!string.IsNullOrEmpty(tagprefix))
            {
                var Clients = dbcontext.UserProfile.Where(u => u.Mem_ID != userid && u.Mem_Name.StartsWith(tagprefix.Trim()) && u.Email_confirm == true).OrderBy(u => u.Mem_Name);
                // Mutual count example: the candidate's friends {4,7} against the session user's
                // {7,9} gives 1. status, Mem_id2 and frndListId come from the first request row
                // between the two users in any status, and take default values when no row exists.
                var searchResult = Clients.Select(c => new
                {
                    Mautualfrnd = dbcontext.FreindRequest.Where(f1 => f1.Mem_id2 == c.Mem_ID && f1.Status == 1).Select(f1 => f1.Mem_id1)
                        .Union(dbcontext.FreindRequest.Where(f2 => f2.Mem_id1 == c.Mem_ID && f2.Status == 1).Select(f2 => f2.Mem_id2))
                        .Intersect(allIds).Count(),
                    Mem_Name = c.Mem_Name,
                    Mem_LName = c.Mem_LName,
                    Mem_Gender = c.Mem_Gender,
                    Mem_ID = c.Mem_ID,
                    Mem_photo = c.Mem_photo,
                    status = (from frnd in dbcontext.FreindRequest where (frnd.Mem_id1 == userid || frnd.Mem_id2 == userid) && (frnd.Mem_id1 == c.Mem_ID || frnd.Mem_id2 == c.Mem_ID) select frnd.Status).FirstOrDefault().ToString(),
                    Mem_id2 = (from frnd in dbcontext.FreindRequest where (frnd.Mem_id1 == userid || frnd.Mem_id2 == userid) && (frnd.Mem_id1 == c.Mem_ID || frnd.Mem_id2 == c.Mem_ID) select frnd.Mem_id1).FirstOrDefault(),
                    frndListId = (from frnd in dbcontext.FreindRequest where (frnd.Mem_id1 == userid || frnd.Mem_id2 == userid) && (frnd.Mem_id1 == c.Mem_ID || frnd.Mem_id2 == c.Mem_ID) select frnd.FriendList_Id).FirstOrDefault()
                }).Skip(pageSize * pageIndex).Take(pageSize);
                // Skip works because Clients is already ordered by Mem_Name. Example: pageIndex 2
                // with pageSize 10 skips 20 rows and returns rows 21 to 30.
                return Json(searchResult.ToList(), JsonRequestBehavior.AllowGet);
            }
            else
            {

                // Same projection and paging as the prefix branch, but over every other confirmed
                // user.
                var Clients = dbcontext.UserProfile.Where(u => u.Mem_ID != userid && u.Email_confirm == true).OrderBy(u => u.Mem_Name);
                var searchResult = Clients.Select(c => new
                {
                    Mautualfrnd = dbcontext.FreindRequest.Where(f1 => f1.Mem_id2 == c.Mem_ID && f1.Status == 1).Select(f1 => f1.Mem_id1)
                        .Union(dbcontext.FreindRequest.Where(f2 => f2.Mem_id1 == c.Mem_ID && f2.Status == 1).Select(f2 => f2.Mem_id2))
                        .Intersect(allIds).Count(),
                    Mem_Name = c.Mem_Name,
                    Mem_LName = c.Mem_LName,
                    Mem_Gender = c.Mem_Gender,
                    Mem_ID = c.Mem_ID,
                    Mem_photo = c.Mem_photo,
                    status = (from frnd in dbcontext.FreindRequest where (frnd.Mem_id1 == userid || frnd.Mem_id2 == userid) && (frnd.Mem_id1 == c.Mem_ID || frnd.Mem_id2 == c.Mem_ID) select frnd.Status).FirstOrDefault().ToString(),
                    Mem_id2 = (from frnd in dbcontext.FreindRequest where (frnd.Mem_id1 == userid || frnd.Mem_id2 == userid) && (frnd.Mem_id1 == c.Mem_ID || frnd.Mem_id2 == c.Mem_ID) select frnd.Mem_id1).FirstOrDefault(),
                    frndListId = (from frnd in dbcontext.FreindRequest where (frnd.Mem_id1 == userid || frnd.Mem_id2 == userid) && (frnd.Mem_id1 == c.Mem_ID || frnd.Mem_id2 == c.Mem_ID) select frnd.FriendList_Id).FirstOrDefault()
                }).Skip(pageSize * pageIndex).Take(pageSize);

            // ToList runs the query; the result goes back as JSON and GET requests are allowed.
            var lst =
                searchResult.ToList(); return Json(lst, JsonRequestBehavior.AllowGet);
            }
        }
    }


}
