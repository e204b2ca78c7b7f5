/*
 * Adds to the EF6 context the sets for industries, business types, communities, groups with their
 * members and favourites, and group topics with media, comments, likes and shares. Each set maps
 * one model class, and queries reach its table only through these property names.
 */
using System.Data.Entity;
using Models;

namespace DBConnection
{
    public partial class ChatSystemEntites
    {
        public DbSet<IndustryModel> Industry { get; set; }
        public DbSet<BusinessTypeModel> BusinessType { get; set; }
        public DbSet<BusinessCommunityModel> BusinessCommunity { get; set; }
        public DbSet<GroupModel> Group { get; set; }
        public DbSet<GroupMemberModel> GroupMember { get; set; }
        public DbSet<FavouriteGroupModel> FavouriteGroup { get; set; }
        public DbSet<GroupTopicModel> GroupTopic { get; set; }
        public DbSet<GroupTopicMediaModel> GroupTopicMedia { get; set; }
        public DbSet<GroupTopicCommentModel> GroupTopicComment { get; set; }
        public DbSet<GroupTopicLikeModel> GroupTopicLike { get; set; }
        public DbSet<GroupTopicShareModel> GroupTopicShare { get; set; }
    }
}
