using System.Data.Entity;
using Models;

namespace DBConnection
{
    /// <summary>
    /// The site's database. Each area of the site declares its own sets in a part of this class
    /// (ChatSystemEntites.*.cs beside this file).
    /// </summary>
    public partial class ChatSystemEntites : DbContext
    {
        public ChatSystemEntites() : base("name=ChatSystemEntites")
        {
        }

        public DbSet<UserProfileModel> UserProfile { get; set; }
        public DbSet<FriendRequestModel> FreindRequest { get; set; }
        public DbSet<ChatPrivateMessageMaster> ChatPrivateMessageMasters { get; set; }
        public DbSet<ChatPrivateMessageDetail> ChatPrivateMessageDetails { get; set; }
        public DbSet<ChatMessageDetail> ChatMessageDetails { get; set; }
        public DbSet<ContactUsModel> ContactUs { get; set; }
    }
}
