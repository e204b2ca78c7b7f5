/*
 * Loads and edits a member's profile and lists his friends. Each method opens and disposes its own
 * context, so the entities it returns are detached.
 */
using DBConnection;
using Models;
using System.Collections.Generic;
using System.Linq;
using ViewModels;

namespace ActPal.Repository.Member
{
    public class UserRepository
    {
        public UserProfileModel getBasicInfoById(int userId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Find answers null when no member has that id.
                return db.UserProfile.Find(userId);
            }
        }

        public void EditBasicInfoById(UserBasicInfoViewModel user)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Only name, last name, gender and birth date are copied, and the other columns
                // keep their stored values; user.Mem_ID must name an existing member.
                UserProfileModel m = db.UserProfile.Find(user.Mem_ID);
                m.Mem_Name = user.Mem_Name;
                m.Mem_LName = user.Mem_LName;
                m.Mem_Gender = user.Mem_Gender;
                m.Mem_DOB = user.Mem_DOB;
                db.SaveChanges();
            }
        }

        /// <summary>The member's confirmed friends whose name contains the keyword.</summary>
        public List<FriendRequestViewModel> getFriendsList(int memId, string keyword)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // A null keyword becomes "", which every name contains, so all friends are listed;
                // lowering both sides makes the match case-insensitive.
                string key = (keyword ?? "").ToLower();
                // ToList loads the member's confirmed friendships, so the join, name filter and
                // sort that follow run in memory. The join key picks the other member: for memId
                // 7, a row with Mem_id1 3 and Mem_id2 7 joins user 3.
                return (from f in db.FreindRequest.Where(f => f.Status == 1 && (f.Mem_id1 == memId || f.Mem_id2 == memId)).ToList()
                        join u in db.UserProfile on (f.Mem_id1 == memId ? f.Mem_id2 : f.Mem_id1) equals u.Mem_ID
                        let name = u.Mem_Name + " " + u.Mem_LName
                        where name.ToLower().Contains(key)
                        orderby name
                        select new FriendRequestViewModel
                        {
                            RequestID = f.FriendList_Id,
                            Mem_ID = u.Mem_ID,
                            Mem_Name = name,
                            Mem_Pic = u.Mem_photo
                        }).ToList();
            }
        }

        public List<UserBasicInfoViewModel> getUserProfile(int userId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Mem_ID is the key, so the list holds one profile or none.
                return db.UserProfile.Where(u => u.Mem_ID == userId).Select(u => new UserBasicInfoViewModel
                {
                    Mem_ID = u.Mem_ID,
                    Mem_Name = u.Mem_Name,
                    Mem_LName = u.Mem_LName,
                    Mem_Gender = u.Mem_Gender,
                    Mem_DOB = u.Mem_DOB,
                    Email = u.Email,
                    Mem_photo = u.Mem_photo
                }).ToList();
            }
        }
    }
}
