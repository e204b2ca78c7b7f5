/*
 * Reads and writes talent posts with their media, likes, comments and share status, each method in
 * its own ChatSystemEntites context that is disposed before it returns. Listing and detail filter
 * posts in memory, then toView joins each post with its author's profile and counts its likes and
 * comments. What a visitor may see rests on shared, which needs a share row from the post's own
 * author with status 1, as _updateShareTalentPostStatus stores it. Edits and deletes find a post
 * or comment only together with the caller's member id, so another member's id finds nothing.
 */
using DBConnection;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ActPal.Repository.Requests;
using ViewModels;

namespace ActPal.Repository.Member
{
    /// <summary>Talent posts: follow 1 my posts, 0 all posts (members), -1 posts shared with visitors.</summary>
    public class TalentPost_Repository
    {
        public List<TalentPostViewModel> getAllTalentPost(int userId, int follow, int page, int pageSize, string requestKey)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The author filter runs in the database, and ToList then brings the rows into
                // memory. This is needed because shared and RequestRepository.has are C# methods
                // that Entity Framework cannot turn into SQL.
                var posts = db.TalentPost.Where(p => follow != 1 || p.Mem_ID == userId).ToList()
                    .Where(p => (follow != -1 || shared(db, p))
                    && RequestRepository.has(p.Description, requestKey)).ToList();
                // posts.Count is the total of all matches, taken before paging, and is copied onto
                // every row. Paging is 1-based: page 3 of size 10 skips 20 and takes posts 21 to
                // 30, newest first. Page 1 or lower skips nothing.
                return toView(db, posts.OrderByDescending(p => p.PostDate).Skip((page - 1) * pageSize).Take(pageSize), posts.Count);
            }
        }

        public TalentPostViewModel getTalentPostDetail(int userId, int pid)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // A member (userId above 0) sees any post, and a visitor sees it only while it is
                // shared. Count is fixed at 1, and null comes back when the id is unknown or the
                // post is hidden.
                return toView(db, db.TalentPost.Where(p => p.TalentPost_ID == pid).ToList().Where(p => userId > 0 || shared(db, p)), 1).FirstOrDefault();
            }
        }

        /// <summary>Visitors see a post only while its author shares it.</summary>
        bool shared(ChatSystemEntites db, TalentPostModel p)
        {
            // The share row must belong to the post's author, so a row another member wrote for
            // this post does not count. Status 2 hides the post again.
            return db.TalentPostShare.Any(s => s.TalentPost_ID == p.TalentPost_ID && s.Mem_ID == p.Mem_ID && s.ShareStatus == 1);
        }

        List<TalentPostViewModel> toView(ChatSystemEntites db, IEnumerable<TalentPostModel> posts, int count)
        {
            // Join keeps the order of posts, so the caller's date order survives. A post whose
            // author has no UserProfile row is dropped, so a page can hold fewer rows than
            // pageSize. Each total costs one query per post.
            return posts.ToList().Join(db.UserProfile, p => p.Mem_ID, u => u.Mem_ID, (p, u) => new TalentPostViewModel
            {
                TalentPost_ID = p.TalentPost_ID,
                Mem_ID = p.Mem_ID,
                Mem_Name = u.Mem_Name + " " + u.Mem_LName,
                Mem_Photo = u.Mem_photo ?? "/Content/images/default-profile.png",
                Description = p.Description,
                PostDate = p.PostDate,
                TotalLike = db.TalentPostLike.Count(l => l.TalentPost_ID == p.TalentPost_ID),
                TotalComment = db.TalentPostComment.Count(c => c.TalentPost_ID == p.TalentPost_ID),
                Count = count
            }).ToList();
        }

        /// <summary>Adds a post (id 0) or changes my post; answers its id, "0" if not mine.</summary>
        public string _addTalentPost(int talentPostId, int userId, string description)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Id 0 makes a new post stamped with the author and the current time. Any other id
                // loads the post only if userId wrote it, so a foreign or unknown id gives null.
                // userId 0 is refused below, even for a new post.
                TalentPostModel post = talentPostId == 0 ? new TalentPostModel { Mem_ID = userId, PostDate = DateTime.Now }
                    : db.TalentPost.FirstOrDefault(p => p.TalentPost_ID == talentPostId && p.Mem_ID == userId);
                if (post == null || userId == 0)
                {
                    return "0";
                }
                post.Description = description;
                db.Entry(post).State = talentPostId == 0 ? System.Data.Entity.EntityState.Added : System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return post.TalentPost_ID.ToString();
            }
        }

        /// <summary>Records the stored files (names joined by ",") of a post; answers how many.</summary>
        public string uploadTalentMedia(int talentPostId, int memId, string imgName)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Empty pieces are dropped and leading slashes cut: "/a.jpg,,b.png" stores a.jpg
                // and b.png and answers "2". A null or empty string stores nothing and answers
                // "0".
                var names = (imgName ?? "").Split(',').Select(n => n.TrimStart('/')).Where(n => n != "").ToList();
                foreach (string name in names)
                {
                    db.TalentPostMedia.Add(new TalentPostMediaModel { TalentPost_ID = talentPostId, Mem_ID = memId, MediaName = name });
                }
                db.SaveChanges();
                return names.Count.ToString();
            }
        }

        public List<TalentPostMediaModel> getTalentPostMedia(int userId, int talentId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.TalentPostMedia.Where(m => m.TalentPost_ID == talentId).ToList();
            }
        }

        /// <summary>"totCount" answers the like count; otherwise toggles my like first.</summary>
        public string getTalentPostLikeCount(int talentId, int userId, string type)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                if (type != "totCount" && userId > 0)
                {
                    // Only a member whose type is not "totCount" toggles; a visitor just gets the
                    // count. An existing like is removed and a missing one added, so two calls in
                    // a row leave the count as it was.
                    var like = db.TalentPostLike.FirstOrDefault(l => l.TalentPost_ID == talentId && l.Mem_ID == userId);
                    if (like == null)
                    {
                        db.TalentPostLike.Add(new TalentPostLikeModel { TalentPost_ID = talentId, Mem_ID = userId });
                    }
                    else
                    {
                        db.TalentPostLike.Remove(like);
                    }
                    db.SaveChanges();
                }
                return db.TalentPostLike.Count(l => l.TalentPost_ID == talentId).ToString();
            }
        }

        /// <summary>Stores my share status when given (1 shared, 2 not); answers it ("0": never set).</summary>
        public string _updateShareTalentPostStatus(int talentId, int shareStatus, int userId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Looked up before the check, so a read-only call (shareStatus 0 or a visitor)
                // still answers the stored status.
                var share = db.TalentPostShare.FirstOrDefault(s => s.TalentPost_ID == talentId && s.Mem_ID == userId);
                if (shareStatus > 0 && userId > 0)
                {
                    if (share == null)
                    {
                        share = db.TalentPostShare.Add(new TalentPostShareModel { TalentPost_ID = talentId, Mem_ID = userId });
                    }
                    share.ShareStatus = shareStatus;
                    db.SaveChanges();
                }
                return share == null ? "0" : share.ShareStatus.ToString();
            }
        }

        public List<TalentPostCommentViewModel> _getAllTalentPostComments(int talentId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Sorted oldest first in the database. The in-memory join keeps that order and
                // leaves out comments whose author has no profile.
                return db.TalentPostComment.Where(c => c.TalentPost_ID == talentId).OrderBy(c => c.CommentDate).ToList()
                    .Join(db.UserProfile, c => c.Mem_ID, u => u.Mem_ID, (c, u) => new TalentPostCommentViewModel
                    {
                        TalentComment_ID = c.TalentComment_ID,
                        Mem_ID = c.Mem_ID,
                        Mem_Name = u.Mem_Name + " " + u.Mem_LName,
                        Comment = c.Comment
                    }).ToList();
            }
        }

        /// <summary>Adds a comment (CommId 0) or changes my comment; answers its id, 0 if refused.</summary>
        public int _addTalentPostComment(int CommId, int senderId, int talentPostId, string message)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Id 0 makes a new comment on talentPostId. Any other id loads the sender's own
                // comment, and then talentPostId is not used.
                TalentPostCommentModel comment = CommId == 0 ? new TalentPostCommentModel { TalentPost_ID = talentPostId, Mem_ID = senderId, CommentDate = DateTime.Now }
                    : db.TalentPostComment.FirstOrDefault(c => c.TalentComment_ID == CommId && c.Mem_ID == senderId);
                // The post must still exist; for an edit, this checks the post that the stored
                // comment belongs to. A visitor (senderId 0) is refused.
                if (comment == null || senderId == 0 || !db.TalentPost.Any(p => p.TalentPost_ID == comment.TalentPost_ID))
                {
                    return 0;
                }
                comment.Comment = message;
                db.Entry(comment).State = CommId == 0 ? System.Data.Entity.EntityState.Added : System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return comment.TalentComment_ID;
            }
        }

        /// <summary>Removes a comment if the member wrote it; answers "1" or "0".</summary>
        public string deleteCommentByMem(int commentId, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var comment = db.TalentPostComment.FirstOrDefault(c => c.TalentComment_ID == commentId && c.Mem_ID == memId);
                if (comment == null)
                {
                    return "0";
                }
                db.TalentPostComment.Remove(comment);
                db.SaveChanges();
                return "1";
            }
        }
    }
}
