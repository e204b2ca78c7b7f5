/*
 * Reads and writes communities, groups, group memberships, topics, experiences, comments, likes
 * and shares, opening a new ChatSystemEntites in each public method. Most edits match Mem_ID as
 * well as the row's id, and when nothing matches they answer "0" (or 0 for int ids) without
 * saving. Listing methods load the candidate rows, filter them in memory through
 * RequestRepository.has, order them, cut one page with Skip((page - 1) * pageSize) and put the
 * total number of matches in every item's Count. A group membership row has status 1 for a member
 * and 4 for a pending invitation.
 */
using DBConnection;
using Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ActPal.Repository.Requests;
using ViewModels;

namespace ActPal.Repository.Community
{
    /// <summary>Communities, groups, their members and topics (an experience is a topic of a service); answers "0" when refused.</summary>
    public class Community_Repository
    {
        /// <summary>
        /// Shown for a member whose profile has no photo (Mem_photo null).
        /// </summary>
        const string noPhoto = "/Content/images/default-profile.png";

        /// <summary>
        /// id 0 creates a community owned by memberId with Status 1; any other id edits that
        /// community only when memberId owns it. Answers "-1" for a blank name, "0" when the
        /// community isn't found or isn't the caller's, and otherwise the community id.
        /// </summary>
        public string addMemCommunity(int id, int industryId, int busTypeId, string communityName, int memberId)
        {
            if (string.IsNullOrWhiteSpace(communityName))
            {
                return "-1";
            }
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                BusinessCommunityModel comm = id == 0 ? new BusinessCommunityModel { Mem_ID = memberId, Status = 1 }
                    : db.BusinessCommunity.FirstOrDefault(c => c.Community_ID == id && c.Mem_ID == memberId);
                if (comm == null)
                {
                    return "0";
                }
                comm.Industry_ID = industryId;
                comm.BusType_ID = busTypeId;
                comm.CommunityName = communityName.Trim();
                // The new object is marked Added; the loaded one is marked Modified, so every
                // column is written, not just the three set above.
                db.Entry(comm).State = id == 0 ? EntityState.Added : EntityState.Modified;
                db.SaveChanges();
                // SaveChanges has filled in the store-generated key by now, so a new community
                // answers its new id.
                return comm.Community_ID.ToString();
            }
        }

        public List<BusinessCommunityViewModel> getMemberCommunities(int memberId, int page, int pageSize, string requestKey)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The keyword test runs after ToList, in memory, so RequestRepository.has is
                // called as ordinary C# on each of the member's communities; the sorted list is
                // kept whole so its Count is the total number of matches.
                var comms = db.BusinessCommunity.Where(c => c.Mem_ID == memberId).ToList().Where(c => RequestRepository.has(c.CommunityName, requestKey)).OrderBy(c => c.CommunityName).ToList();
                // Example: page 2 with pageSize 10 skips 10 and takes items 11 to 20; a page of 0
                // or less skips nothing. Each row looks up its industry and business type names
                // with Find, which answers from the context's cache when that id was loaded
                // already, and gives a null name when the row is missing.
                return comms.Skip((page - 1) * pageSize).Take(pageSize).Select(c => new BusinessCommunityViewModel
                {
                    Community_ID = c.Community_ID,
                    Industry_ID = c.Industry_ID,
                    IndustryName = db.Industry.Find(c.Industry_ID)?.IndustryName,
                    BusType_ID = c.BusType_ID,
                    BusTypeName = db.BusinessType.Find(c.BusType_ID)?.BusTypeName,
                    CommunityName = c.CommunityName,
                    Status = c.Status,
                    Count = comms.Count
                }).ToList();
            }
        }

        /// <summary>
        /// Only the owner can change the status; other callers get "0".
        /// </summary>
        public string _updateMemCommunityStatus(int memberId, int commId, int status)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var comm = db.BusinessCommunity.FirstOrDefault(c => c.Community_ID == commId && c.Mem_ID == memberId);
                if (comm == null)
                {
                    return "0";
                }
                comm.Status = status;
                db.SaveChanges();
                return "1";
            }
        }

        /// <summary>Adds a group to my community with me as member (groupId 0), or renames my group.</summary>
        public string _add_new_groups(int groupId, int commId, string groupName, int memberId)
        {
            // A blank name answers "-1" before the database is touched.
            if (string.IsNullOrWhiteSpace(groupName))
            {
                return "-1";
            }
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                GroupModel group = groupId == 0 ? new GroupModel { Community_ID = commId, Mem_ID = memberId, Status = 1 }
                    : db.Group.FirstOrDefault(g => g.Group_ID == groupId && g.Mem_ID == memberId);
                // A new group is refused unless the caller owns the community; an existing group
                // is found only among the caller's own groups.
                if (group == null || (groupId == 0 && !db.BusinessCommunity.Any(c => c.Community_ID == commId && c.Mem_ID == memberId)))
                {
                    return "0";
                }
                group.GroupName = groupName.Trim();
                db.Entry(group).State = groupId == 0 ? EntityState.Added : EntityState.Modified;
                db.SaveChanges();
                // The creator's membership row needs Group_ID, which exists only after the first
                // SaveChanges, so it is added and saved in a second step.
                if (groupId == 0)
                {
                    db.GroupMember.Add(new GroupMemberModel { Group_ID = group.Group_ID, Mem_ID = memberId, Status = 1 });
                    db.SaveChanges();
                }
                return group.Group_ID.ToString();
            }
        }

        /// <summary>The groups I belong to or am invited to, of one community (0: all), only my favourites when fav is 1.</summary>
        public List<GroupViewModel> getMemberGroups(int commId, int memberId, int page, int pageSize, string keyword, int fav)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Favourites are loaded once as a list, so both the fav filter and each item's
                // Favourite flag test it in memory.
                var favs = db.FavouriteGroup.Where(f => f.Mem_ID == memberId).Select(f => f.Group_ID).ToList();
                // Takes every membership row of the member, whatever its status, so pending
                // invitations are listed too and MemStatus tells them apart. The join with
                // db.Group runs in memory. commId 0 keeps every community and fav 1 keeps only
                // favourites.
                var groups = db.GroupMember.Where(m => m.Mem_ID == memberId).ToList()
                    .Join(db.Group, m => m.Group_ID, g => g.Group_ID, (m, g) => new { m, g })
                    .Where(x => (commId == 0 || x.g.Community_ID == commId) && RequestRepository.has(x.g.GroupName, keyword) && (fav != 1 || favs.Contains(x.g.Group_ID)))
                    .OrderBy(x => x.g.GroupName).ToList();
                return groups.Skip((page - 1) * pageSize).Take(pageSize).Select(x => new GroupViewModel
                {
                    Group_ID = x.g.Group_ID,
                    Community_ID = x.g.Community_ID,
                    CommunityName = db.BusinessCommunity.Find(x.g.Community_ID)?.CommunityName,
                    Mem_ID = x.g.Mem_ID,
                    GroupName = x.g.GroupName,
                    GroupImage = x.g.GroupImage,
                    Status = x.g.Status,
                    GroupMem_ID = x.m.GroupMem_ID,
                    MemStatus = x.m.Status,
                    Favourite = favs.Contains(x.g.Group_ID),
                    Count = groups.Count
                }).ToList();
            }
        }

        /// <summary>Invites (status 4) a member who is not yet in the group, when I am in it; its owner may also add (1).</summary>
        public string _add_Group_Member(int memberId, int memId, int groupId, int status)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Refused when memId already has a row in the group (member or invited), when the
                // caller is not an active (status 1) member, or when the status is anything but 4
                // and the caller doesn't own the group. Example: a non-owner member asking for
                // status 1 gets "0"; asking for 4 inserts an invitation.
                if (db.GroupMember.Any(m => m.Group_ID == groupId && m.Mem_ID == memId)
                    || !db.GroupMember.Any(m => m.Group_ID == groupId && m.Mem_ID == memberId && m.Status == 1)
                    || (status != 4 && !db.Group.Any(g => g.Group_ID == groupId && g.Mem_ID == memberId)))
                {
                    return "0";
                }
                db.GroupMember.Add(new GroupMemberModel { Group_ID = groupId, Mem_ID = memId, Status = status });
                db.SaveChanges();
                return "1";
            }
        }

        public string getNewInvitionCountByMemId(int memberId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Counts the member's pending invitations, status 4, across all groups.
                return db.GroupMember.Count(m => m.Mem_ID == memberId && m.Status == 4).ToString();
            }
        }

        /// <summary>Status 1 accepts my invitation; any other declines it or leaves the group.</summary>
        public string memGroupStatusUpdate(int memberId, int status, int groupId, int grMemId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The row must match its own id, the group and the caller, so a member can only
                // accept, decline or leave for himself.
                var mem = db.GroupMember.FirstOrDefault(m => m.GroupMem_ID == grMemId && m.Group_ID == groupId && m.Mem_ID == memberId);
                if (mem == null)
                {
                    return "0";
                }
                if (status == 1)
                {
                    mem.Status = 1;
                }
                else
                {
                    // Declining an invitation and leaving a group both delete the membership row,
                    // so the member can be invited again later.
                    db.GroupMember.Remove(mem);
                }
                db.SaveChanges();
                return "1";
            }
        }

        /// <summary>Members not yet in the group nor invited, by name or email.</summary>
        public List<GroupMemberViewModel> getAllMemberForGroup(int groupId, int memberId, string keyword)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // A null keyword becomes "", which every name contains, so the list is then simply
                // the first 20 non-members.
                string key = (keyword ?? "").ToLower();
                // Invited members have rows too, so they are left out as well as members; the list
                // becomes a SQL IN test.
                var inGroup = db.GroupMember.Where(m => m.Group_ID == groupId).Select(m => m.Mem_ID).ToList();
                // The caller is excluded, and at most 20 profiles are returned; the name is
                // searched as first and last name joined by a space, and the email in lower case.
                return db.UserProfile.Where(u => u.Mem_ID != memberId && !inGroup.Contains(u.Mem_ID)
                    && ((u.Mem_Name + " " + u.Mem_LName).ToLower().Contains(key) || (u.Email ?? "").ToLower().Contains(key)))
                    .Take(20).ToList().Select(u => new GroupMemberViewModel { Mem_ID = u.Mem_ID, Mem_Name = u.Mem_Name + " " + u.Mem_LName, Mem_Photo = u.Mem_photo ?? noPhoto }).ToList();
            }
        }

        public List<GroupMemberViewModel> getGroupMemberList(int groupId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Includes every status, so invited members appear beside members and Status tells
                // them apart.
                return db.GroupMember.Where(m => m.Group_ID == groupId).ToList().Join(db.UserProfile, m => m.Mem_ID, u => u.Mem_ID,
                    (m, u) => new GroupMemberViewModel { Mem_ID = m.Mem_ID, Mem_Name = u.Mem_Name + " " + u.Mem_LName, Mem_Photo = u.Mem_photo ?? noPhoto, Status = m.Status }).ToList();
            }
        }

        /// <summary>Adds the group to my favourites ("1") or takes it out ("0").</summary>
        public string _addFavouriteGroup(int memberId, int groupId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // A toggle: a missing favourite row is added and the answer is "1"; an existing
                // one is removed and the answer is "0".
                var fav = db.FavouriteGroup.FirstOrDefault(f => f.Group_ID == groupId && f.Mem_ID == memberId);
                if (fav == null)
                {
                    db.FavouriteGroup.Add(new FavouriteGroupModel { Group_ID = groupId, Mem_ID = memberId });
                }
                else
                {
                    db.FavouriteGroup.Remove(fav);
                }
                db.SaveChanges();
                return fav == null ? "1" : "0";
            }
        }

        /// <summary>
        /// Only the group's owner can change its status; other callers get "0".
        /// </summary>
        public string _updateGroupStatus(int memberId, int groupId, int status)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var group = db.Group.FirstOrDefault(g => g.Group_ID == groupId && g.Mem_ID == memberId);
                if (group == null)
                {
                    return "0";
                }
                group.Status = status;
                db.SaveChanges();
                return "1";
            }
        }

        /// <summary>Records the picture ("/name") of my group.</summary>
        public string uploadGroupImage(int memId, int groupId, string imgName)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The group must be owned by memId; the image name is stored as given.
                var group = db.Group.FirstOrDefault(g => g.Group_ID == groupId && g.Mem_ID == memId);
                if (group == null)
                {
                    return "0";
                }
                group.GroupImage = imgName;
                db.SaveChanges();
                return "1";
            }
        }

        /// <summary>Adds a topic to a group (topicId 0) or changes my topic; answers its id.</summary>
        public int _addGroupTopic(int topicId, int memberId, int grId, string topicName, string description)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // saveTopic decides between creating and updating; the ServiceCat_ID left at 0 is
                // what marks a plain group topic.
                return saveTopic(db, new GroupTopicModel { Topic_ID = topicId, Group_ID = grId, Mem_ID = memberId, TopicName = topicName, Description = description });
            }
        }

        /// <summary>Adds my experience of a service offer (RequestDetail), titled as the offer.</summary>
        public int _addExperienceTopic(int topicId, int memberId, int grId, int serviceCat, int serviceId, string description)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The topic's name is copied from the offer's title; an unknown serviceId answers
                // 0 and saves nothing.
                string title = db.RequestDetail.Where(s => s.Request_Details_ID == serviceId).Select(s => s.Request_Title).FirstOrDefault();
                if (title == null)
                {
                    return 0;
                }
                return saveTopic(db, new GroupTopicModel { Topic_ID = topicId, Group_ID = grId, Mem_ID = memberId, ServiceCat_ID = serviceCat, Service_ID = serviceId, TopicName = title, Description = description });
            }
        }

        /// <summary>
        /// Shared by group topics and experiences. A topic found by its id and owned by the caller
        /// gets only its name and description changed, so its group, service and date stay. Topic
        /// id 0 with no match adds a new topic dated now. Any other id that isn't the caller's
        /// answers 0 without saving. Example: topicId 7 owned by someone else answers 0.
        /// </summary>
        int saveTopic(ChatSystemEntites db, GroupTopicModel topic)
        {
            GroupTopicModel old = db.GroupTopic.FirstOrDefault(t => t.Topic_ID == topic.Topic_ID && t.Mem_ID == topic.Mem_ID);
            if (old != null)
            {
                old.TopicName = topic.TopicName;
                old.Description = topic.Description;
            }
            else if (topic.Topic_ID == 0)
            {
                topic.TopicDate = DateTime.Now;
                db.GroupTopic.Add(topic);
            }
            else
            {
                return 0;
            }
            db.SaveChanges();
            // For a new topic the id comes from SaveChanges; for an update it is the existing
            // row's id.
            return (old ?? topic).Topic_ID;
        }

        public List<GroupTopicDiscussionViewModel> getAllGroupTopicsById(int memberId, int grId, int page, int pageSize, string keyword)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // ServiceCat_ID 0 keeps plain group topics and leaves experiences out; the keyword
                // is tested against the name and description joined.
                var topics = db.GroupTopic.Where(t => t.Group_ID == grId && t.ServiceCat_ID == 0).ToList().Where(t => RequestRepository.has(t.TopicName + t.Description, keyword)).ToList();
                // Newest first, one page, with the total number of matches passed on as Count.
                return topicView(db, topics.OrderByDescending(t => t.TopicDate).Skip((page - 1) * pageSize).Take(pageSize), topics.Count);
            }
        }

        /// <summary>The experiences of a service category, of my current group when one is open.</summary>
        public List<GroupTopicDiscussionViewModel> getAllExpTopicsById(int catId, int memberId, int grId, int page, int pageSize, string keyword)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // grId 0 takes the category's experiences from every group; only the description
                // is searched.
                var topics = db.GroupTopic.Where(t => t.ServiceCat_ID == catId && (grId == 0 || t.Group_ID == grId)).ToList().Where(t => RequestRepository.has(t.Description, keyword)).ToList();
                return topicView(db, topics.OrderByDescending(t => t.TopicDate).Skip((page - 1) * pageSize).Take(pageSize), topics.Count);
            }
        }

        public GroupTopicDiscussionViewModel getTopicDetailsById(int memberId, int topicId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Count is 1 for a single topic; null comes back when no topic has that id or its
                // author has no profile.
                return topicView(db, db.GroupTopic.Where(t => t.Topic_ID == topicId), 1).FirstOrDefault();
            }
        }

        public GroupTopicDiscussionViewModel getExperienceTopicDetail(int memberId, int topicId)
        {
            // Experiences are stored as group topics, so the same lookup serves both.
            return getTopicDetailsById(memberId, topicId);
        }

        List<GroupTopicDiscussionViewModel> topicView(ChatSystemEntites db, IEnumerable<GroupTopicModel> topics, int count)
        {
            // The inner join with UserProfile runs in memory and drops any topic whose author has
            // no profile, so a page can hold fewer items than pageSize while Count still counts
            // them.
            return topics.ToList().Join(db.UserProfile, t => t.Mem_ID, u => u.Mem_ID, (t, u) => new GroupTopicDiscussionViewModel
            {
                Topic_ID = t.Topic_ID,
                Mem_ID = t.Mem_ID,
                Mem_Name = u.Mem_Name + " " + u.Mem_LName,
                Mem_Photo = u.Mem_photo ?? noPhoto,
                TopicName = t.TopicName,
                Description = t.Description,
                TopicDate = t.TopicDate,
                Count = count
            }).ToList();
        }

        /// <summary>
        /// Returns the stored media rows as they are, with no check of who is asking.
        /// </summary>
        public List<GroupTopicMediaModel> getTopicMediaById(int memberId, int topicId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.GroupTopicMedia.Where(m => m.Topic_ID == topicId).ToList();
            }
        }

        /// <summary>Records the stored files (names joined by ",") of a topic; answers how many.</summary>
        public string uploadTopicMedia(int userid, int topicId, string imgName, string mediaType)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Empty names are dropped: "a.jpg,,b.jpg" adds two rows and answers "2"; a null or
                // empty string adds nothing and answers "0".
                var names = (imgName ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string name in names)
                {
                    db.GroupTopicMedia.Add(new GroupTopicMediaModel { Topic_ID = topicId, Mem_ID = userid, MediaName = name, MediaType = mediaType });
                }
                db.SaveChanges();
                return names.Length.ToString();
            }
        }

        /// <summary>The comments of a topic (type 0 group topic, 1 experience), 50 a page, oldest first.</summary>
        public List<GroupTopicCommentViewModel> getGroupsTopicComments(int topicId, int page, int topicType)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // All of the topic's comments of that type are loaded, so Count is the total
                // before paging and before the join.
                var comments = db.GroupTopicComment.Where(c => c.Topic_ID == topicId && c.TopicType == topicType).ToList();
                // Fixed pages of 50: page 3 skips 100. Comments whose author has no profile are
                // dropped by the join.
                return comments.Skip((page - 1) * 50).Take(50).Join(db.UserProfile, c => c.Mem_ID, u => u.Mem_ID, (c, u) => new GroupTopicCommentViewModel
                {
                    GrComment_ID = c.GrComment_ID,
                    Mem_ID = c.Mem_ID,
                    Mem_Name = u.Mem_Name + " " + u.Mem_LName,
                    Comment = c.Comment,
                    Count = comments.Count
                }).ToList();
            }
        }

        /// <summary>"totCount" answers the like count; otherwise toggles my like first.</summary>
        public string getGroupsTopicLikeCount(int topicId, int memberId, string type, int topicType)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Any type other than "totCount" toggles the caller's like: added when missing,
                // removed when present.
                if (type != "totCount")
                {
                    var like = db.GroupTopicLike.FirstOrDefault(l => l.Topic_ID == topicId && l.TopicType == topicType && l.Mem_ID == memberId);
                    if (like == null)
                    {
                        db.GroupTopicLike.Add(new GroupTopicLikeModel { Topic_ID = topicId, TopicType = topicType, Mem_ID = memberId });
                    }
                    else
                    {
                        db.GroupTopicLike.Remove(like);
                    }
                    db.SaveChanges();
                }
                // The count covers every member's likes of this topic and type, taken after any
                // toggle is saved.
                return db.GroupTopicLike.Count(l => l.Topic_ID == topicId && l.TopicType == topicType).ToString();
            }
        }

        /// <summary>Stores my share status when given (1 shared, 2 not); answers it ("0": never set).</summary>
        public string _updateShareGroupTopicStatsu(int topicId, int shareStatus, int memberId, int topicType)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var share = db.GroupTopicShare.FirstOrDefault(s => s.Topic_ID == topicId && s.TopicType == topicType && s.Mem_ID == memberId);
                // A shareStatus of 0 or less only reads the caller's current status and changes
                // nothing.
                if (shareStatus > 0)
                {
                    if (share == null)
                    {
                        // Add returns the entity it now tracks, so the status set next is saved on
                        // the new row.
                        share = db.GroupTopicShare.Add(new GroupTopicShareModel { Topic_ID = topicId, TopicType = topicType, Mem_ID = memberId });
                    }
                    share.ShareStatus = shareStatus;
                    db.SaveChanges();
                }
                return share == null ? "0" : share.ShareStatus.ToString();
            }
        }

        /// <summary>Adds a comment to a topic (CommId 0) or changes my comment; answers its id.</summary>
        public int _addGroupTopicComment(int CommId, int senderId, int topicId, string message, int commType)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // CommId 0 starts a new comment on the topic; any other id must be the caller's
                // own comment. A missing comment or a blank message answers 0 before anything is
                // saved.
                GroupTopicCommentModel comment = CommId == 0 ? new GroupTopicCommentModel { Topic_ID = topicId, TopicType = commType, Mem_ID = senderId }
                    : db.GroupTopicComment.FirstOrDefault(c => c.GrComment_ID == CommId && c.Mem_ID == senderId);
                if (comment == null || string.IsNullOrWhiteSpace(message))
                {
                    return 0;
                }
                comment.Comment = message;
                db.Entry(comment).State = CommId == 0 ? EntityState.Added : EntityState.Modified;
                db.SaveChanges();
                return comment.GrComment_ID;
            }
        }

        /// <summary>
        /// Only the comment's author can delete it; anyone else gets "0".
        /// </summary>
        public string deleteCommentByMem(int commentId, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var comment = db.GroupTopicComment.FirstOrDefault(c => c.GrComment_ID == commentId && c.Mem_ID == memId);
                if (comment == null)
                {
                    return "0";
                }
                db.GroupTopicComment.Remove(comment);
                db.SaveChanges();
                return "1";
            }
        }
    }
}
