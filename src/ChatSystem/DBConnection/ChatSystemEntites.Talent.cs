/*
 * Adds the sets for talent posts and for the media, comments, likes and shares that hang on a post
 * through TalentPost_ID.
 */
using System.Data.Entity;
using Models;

namespace DBConnection
{
    public partial class ChatSystemEntites
    {
        public DbSet<TalentPostModel> TalentPost { get; set; }
        public DbSet<TalentPostMediaModel> TalentPostMedia { get; set; }
        public DbSet<TalentPostCommentModel> TalentPostComment { get; set; }
        public DbSet<TalentPostLikeModel> TalentPostLike { get; set; }
        public DbSet<TalentPostShareModel> TalentPostShare { get; set; }
    }
}
