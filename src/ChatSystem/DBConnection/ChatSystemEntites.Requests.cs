/*
 * Adds the sets for offers and their request histories, with likes, ratings, notifications,
 * comments, visits, photos, movies, documents and document shares. Several property names, such as
 * ReqDetailHist, ratingPoint and comments, differ from their model names, and queries must use
 * them as declared.
 */
using System.Data.Entity;
using Models;

namespace DBConnection
{
    public partial class ChatSystemEntites
    {
        public DbSet<RequestDetailModel> RequestDetail { get; set; }
        public DbSet<RequestDetailHistoryModel> ReqDetailHist { get; set; }
        public DbSet<RequestDetailLikeModel> RequestDetailLike { get; set; }
        public DbSet<RequestDetailRatingModel> ratingPoint { get; set; }
        public DbSet<NotificationsModel> Notification { get; set; }
        public DbSet<RequestDetailCommentModel> comments { get; set; }
        public DbSet<RequestVisitorModel> RequestVisitor { get; set; }
        public DbSet<RequestPhotoModel> RequestPhoto { get; set; }
        public DbSet<RequestMovieModel> RequestMovie { get; set; }
        public DbSet<RequestDocumentModel> RequestDocument { get; set; }
        public DbSet<DocumentShareModel> DocumentShare { get; set; }
    }
}
