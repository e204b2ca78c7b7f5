/*
 * Drives a member chat and live comment updates over SignalR. Connect binds the session member's
 * profile to the current connection id, builds the friend list with unread counts, and announces
 * the user to everyone else. OnDisconnected clears that id. SendPrivateMessage reads the id to
 * tell whether the recipient is online, which decides live delivery and whether the stored message
 * counts as read. The comment and talent post methods save through repositories under the session
 * member id, then broadcast the change to other clients and to the caller. The caller can tell the
 * two broadcasts apart by a flag.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using DBConnection;
using Models;
using ViewModels;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Infrastructure;
using ActPal.Repository.Community;
using ActPal.Repository.Member;

namespace ChatSystem.ChatHub
{
    public class ChatHub : Hub
    {
        /// <summary>
        /// Static, so it is shared by every connection: each Connect overwrites it with the email
        /// the caller passed, and it holds only the latest caller's value.
        /// </summary>
        public static string emailIDLoaded = "";
        /// <summary>
        /// Hub instances are created per invocation, so these two counters do not carry over
        /// between calls; Connect resets both to zero.
        /// </summary>
        private int takeCounter;
        private int skipCounter;
        /// <summary>
        /// Static, so server code outside a hub call can use it; it goes through the global hub
        /// context and calls displayStatus with no arguments on every connected client.
        /// </summary>
        public static void PendingRequest()
        {
            IHubContext context = GlobalHost.ConnectionManager.GetHubContext<ChatHub>();
            context.Clients.All.displayStatus();
        }
        public void Connect(string userName, String email, int userid)
        {
            var id = Context.ConnectionId;
            userid = memberId(); // the member logged in on the session, not the id the page sends
            emailIDLoaded = email;
            using (ChatSystemEntites objChatSystemEntities = new ChatSystemEntites())
            {
                // The connection id is written only when no profile holds it yet, so a repeated
                // Connect on the same connection skips the save. A UserProfile row must exist for
                // the session member, or the assignment below has nothing to update.
                if (objChatSystemEntities.UserProfile.Count(u => u.ConnectionID == id) == 0)
                {
                    UserProfileModel objUserProfile = objChatSystemEntities.UserProfile.Where(u => u.Mem_ID == userid).FirstOrDefault();
                    objUserProfile.ConnectionID = id;
                    objChatSystemEntities.Entry(objUserProfile).State = System.Data.Entity.EntityState.Modified;
                    objChatSystemEntities.SaveChanges();
                }
                // The profile is reloaded by connection id, and the stored email replaces the
                // parameter. From here on, the passed email only feeds emailIDLoaded.
                var currentUser = objChatSystemEntities.UserProfile.FirstOrDefault(u => u.ConnectionID == id);
                email = currentUser.Email;
                // Accepted requests (Status 1) count in either direction, and each projection
                // keeps the other member's id. Example: a row with Mem_id1 5 and Mem_id2 9, read
                // for user 9, yields friend 5 from the second query.
                var friendids1 = objChatSystemEntities.FreindRequest.Where(p => p.Mem_id1 == userid && p.Status == 1).
                   Select(p => new
                    {
                       mem_id = p.Mem_id2, FriendList_Id = p.FriendList_Id
                    });
                var friendids2 = objChatSystemEntities.FreindRequest.Where(p => p.Mem_id2 == userid && p.Status == 1).
                   Select(p => new
                   {
                       mem_id = p.Mem_id1, FriendList_Id = p.FriendList_Id
                   });
                // Union drops rows with the same member and friend list id, so a pair can appear
                // once per request row.
                var friendids = friendids1.
                  Union(friendids2).Select(req => new
                  {
                      FreindListID = req.FriendList_Id,
                      Mem_id = req.mem_id
                  });

                // The query stays deferred until ToList. Null photos and null connection ids get
                // defaults, and an empty connection id marks an offline friend. CountUnreadMsg
                // counts stored messages from the friend's email to this user with Read_YN false.
                System.Linq.IQueryable<ChatFriendListViewModel> allfriend = friendids.
                  Join(objChatSystemEntities.UserProfile,
                        req => req.Mem_id,
                        user => user.Mem_ID,
                        (req, user) => new ChatFriendListViewModel() {
                            RequestID = req.FreindListID,
                            Mem_ID = user.Mem_ID,
                            Mem_Name = user.Mem_Name + " " + user.Mem_LName,
                            Mem_Pic = user.Mem_photo == null ? "/Content/images/default-profile.png" : user.Mem_photo,
                            Mem_Email = user.Email,
                            ConnectionID = user.ConnectionID == null ? "" : user.ConnectionID,
                            LoginStatus = user.Mem_Login_Status,
                            CountUnreadMsg = objChatSystemEntities.ChatPrivateMessageDetails.Where(chat =>
                               chat.MasterEmailID == user.Email
                               && chat.ChatToEmailID == email
                               && chat.Read_YN == false
                                ).Select(chat => chat.Message).Count(),
                        });

                takeCounter = 0;
                skipCounter = 0;
                List<ChatFriendListViewModel> friendList = allfriend.ToList();
                // Every row of ChatMessageDetails is loaded and sent; nothing filters it by user.
                List<ChatMessageDetail> contactschats = objChatSystemEntities.ChatMessageDetails.ToList();
                
                Clients.Caller.onConnected(id, userName, friendList, contactschats);
                // Other clients receive the session member id and the stored email, not the values
                // the caller sent.
                Clients.AllExcept(id).onNewUserConnected(userid,userName, email);
            }
        }
        public override Task OnDisconnected(bool stopCalled)
        {
            using (ChatSystemEntites objChatSystemEntities = new ChatSystemEntites())
            {
                // With no profile holding this connection id, for example when Connect never ran,
                // nothing is cleared or broadcast.
                var item = objChatSystemEntities.UserProfile.FirstOrDefault(u => u.ConnectionID == Context.ConnectionId);
                if (item != null)
                {
                    item.ConnectionID = null;
                    objChatSystemEntities.Entry(item).State = System.Data.Entity.EntityState.Modified;
                    objChatSystemEntities.SaveChanges();
                    Clients.All.onUserDisconnected(item.Mem_ID, item.Mem_Name);
                }
            }
            return base.OnDisconnected(stopCalled);
        }

        /// <summary>
        /// Relayed to all clients and never stored.
        /// </summary>
        public void SendMessageToAll(string userName, string message)
        {
            Clients.All.messageReceived(userName, message);
        }
        public void SendPrivateMessage(int toUserId, string message, string status)
        {
            // The sender is found by connection id, so Connect must have run on this connection
            // first; otherwise fromUser is null and the call does nothing.
            string fromUserId = Context.ConnectionId;
            using (ChatSystemEntites objChatSystemEntities = new ChatSystemEntites())
            {
                var toUser = objChatSystemEntities.UserProfile.FirstOrDefault(x => x.Mem_ID == toUserId);
                var fromUser = objChatSystemEntities.UserProfile.FirstOrDefault(x => x.ConnectionID == fromUserId);

                if (toUser != null && fromUser != null)
                {
                    // Only the Click status stores the message; other statuses are relayed but not
                    // saved. Whitespace-only messages are dropped at every step.
                    if (status == "Click" && message.Trim() != "")
                    {
                        AddPrivateMessageinCache(fromUser.Email, toUser.Email, fromUser.Mem_Name + " " + fromUser.Mem_LName, message, toUser.ConnectionID == null ? "Offline" : "Online");
                    }
                    ////send to 2 user by connectionid
                    if (toUser.ConnectionID != null && message.Trim() != "")
                    {
                        // The recipient gets the sender's id, photo and login status. The caller's
                        // echo below gets the recipient's id, login status and connection id.
                        Clients.Client(toUser.ConnectionID).sendPrivateMessage(fromUser.Mem_ID, fromUser.Mem_Name + " " + fromUser.Mem_LName, message, fromUser.Email, toUser.Email, status, fromUser.Mem_ID, fromUser.Mem_photo, fromUser.Mem_Login_Status, toUser.ConnectionID);
                    }
                    if (message.Trim() != "")
                    {
                        Clients.Caller.sendPrivateMessage(toUserId, fromUser.Mem_Name + " " + fromUser.Mem_LName, message, fromUser.Email, toUser.Email, status, fromUser.Mem_ID, fromUser.Mem_photo, toUser.Mem_Login_Status, toUser.ConnectionID);
                    }
                }
            }
        }       
        public void getCommentByUser(int CommId, int senderId, string userName, string imgUrl, int topicId, string message, int commType)
        {
            // senderId is not used; the author is the session member from memberId.
            Community_Repository community = new Community_Repository();
            var objReturn = community._addGroupTopicComment(CommId, memberId(), topicId, message, commType);
            // Other clients get flag 0 and the caller gets 1, so the page can tell the author's
            // copy apart.
            Clients.Others.updateCommentInAllPlaces(objReturn,topicId, userName, imgUrl, message, 0, commType);
            Clients.Caller.updateCommentInAllPlaces(objReturn, topicId, userName, imgUrl, message, 1, commType);
        }
     
        public void deleteCommentByMem(int commentIdDel, int UserId)
        {
            Community_Repository community = new Community_Repository();
            // UserId is not used; the repository receives the session member. The delete is
            // broadcast to everyone once the repository call returns.
            community.deleteCommentByMem(commentIdDel, memberId());
            Clients.All.deleteCommentFromAll(commentIdDel);
        }

        private void AddPrivateMessageinCache(string fromEmail, string chatToEmail, string userName, string message, string touserStatus)
        {
            using (ChatSystemEntites objChatSystemEntities = new ChatSystemEntites())
            {
                var user = objChatSystemEntities.UserProfile.FirstOrDefault(u => u.Email == fromEmail);
                //Add Master User

                var myFriends = objChatSystemEntities.
                ChatPrivateMessageMasters.ToList()
                .Where(a => a.EmailID.Equals(fromEmail)).ToList();

                if (myFriends.Count == 0)
                {
                    ChatPrivateMessageMaster objChatPrivateMessageMaster = new ChatPrivateMessageMaster
                    {
                        EmailID = fromEmail,
                        UserName = userName,
                        Photo = user.Mem_photo
                    };
                    objChatSystemEntities.ChatPrivateMessageMasters.Add(objChatPrivateMessageMaster);
                    objChatSystemEntities.SaveChanges();
                }
                //Add MessageDetails
                ChatPrivateMessageDetail objChatPrivateMessageDetail = new ChatPrivateMessageDetail();
                objChatPrivateMessageDetail.MasterEmailID = fromEmail;
                objChatPrivateMessageDetail.ChatToEmailID = chatToEmail;
                objChatPrivateMessageDetail.Message = message;
                // A message sent while the recipient is online is stored as read, so Connect's
                // unread count includes only messages sent while they were offline. Example:
                // recipient connected, so Read_YN is true and the count stays 0.
                objChatPrivateMessageDetail.Read_YN = touserStatus == "Online";
                objChatSystemEntities.ChatPrivateMessageDetails.Add(objChatPrivateMessageDetail);
                objChatSystemEntities.SaveChanges();
               
            }
        }
        // The member logged in on the session of this connection's requests (0: none), as the site sets Context.User.
        private int memberId()
        {
            int memId;
            // A null or non-numeric name leaves memId at 0, so repository calls then run for
            // member 0.
            int.TryParse(Context.User.Identity.Name, out memId);
            return memId;
        }
        public override Task OnConnected()
        {
            // The raw identity name goes into the caller's client state before the client is told
            // it is initialized. The connection is bound to a profile only later, in Connect.
            Clients.Caller.UserId = Context.User.Identity.Name;
            Clients.Caller.initialized();
            return base.OnConnected();
        }
        public void getTalentPostCommentByUser(int CommId, int senderId, string userName, string imgUrl, int talentPostId, string message)
        {
            TalentPost_Repository talentPost_Repository = new TalentPost_Repository();
            // Same flow as getCommentByUser: senderId is ignored, and the caller gets flag 1 while
            // others get 0.
            var objReturn = talentPost_Repository._addTalentPostComment(CommId, memberId(), talentPostId, message);
            Clients.Others.updateTalentPostCommentInAllPlaces(objReturn, talentPostId, userName, imgUrl, message, 0);
            Clients.Caller.updateTalentPostCommentInAllPlaces(objReturn, talentPostId, userName, imgUrl, message, 1);
        }
        public void _updateAllPlaceTalentPost(int talentPostId, string upDescription)
        {
          // Only relays the new description to other clients; nothing is saved here.
          Clients.Others._updateAllPlaceTalentPost(talentPostId, upDescription);
        }
        public void deleteTalentPostCommentByMem(int commentIdDel, int UserId)
        {
            TalentPost_Repository talentPost_Repository = new TalentPost_Repository();
            talentPost_Repository.deleteCommentByMem(commentIdDel, memberId());
            // Uses the same client method as community comment deletes, so clients receive only
            // the comment id and not which kind was deleted.
            Clients.All.deleteCommentFromAll(commentIdDel);
        }
    }
}
