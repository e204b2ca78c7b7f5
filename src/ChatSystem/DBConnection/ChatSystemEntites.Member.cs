/*
 * Adds the member-side sets to the context: education entries, security questions and answers,
 * albums, photos and service providers, each mapped by EF6 from one model class.
 */
using System.Data.Entity;
using Models;

namespace DBConnection
{
    public partial class ChatSystemEntites
    {
        public DbSet<UserEducationModel> UserEducation { get; set; }
        public DbSet<SecurityQuestionModel> SecurityQue { get; set; }
        public DbSet<UserSecurityAnsModel> UserSecurity { get; set; }
        public DbSet<MemberAlbumModel> MemberAlbum { get; set; }
        public DbSet<MemberPhotoModel> MemberPhoto { get; set; }
        public DbSet<ServiceProviderModel> ServiceProvider { get; set; }
    }
}
