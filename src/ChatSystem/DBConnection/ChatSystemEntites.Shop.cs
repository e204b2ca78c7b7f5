/*
 * Adds the shop's sets to the context: categories with filters and filter values, and products
 * with colours, sizes, stock, media, reviews, likes, questions and answers. It also adds the
 * buying side: carts, wishlists, billing addresses, orders, order lines and returns. Each set maps
 * one model class whose rows point at each other only through int id columns.
 */
using System.Data.Entity;
using Models;

namespace DBConnection
{
    public partial class ChatSystemEntites
    {
        public DbSet<ShopCategoryModel> ShopCategory { get; set; }
        public DbSet<ShopFilterModel> ShopFilter { get; set; }
        public DbSet<ShopFilterValueModel> ShopFilterValue { get; set; }
        public DbSet<ShopProductModel> ShopProduct { get; set; }
        public DbSet<ShopColorModel> ShopColor { get; set; }
        public DbSet<ShopSizeModel> ShopSize { get; set; }
        public DbSet<ShopStockModel> ShopStock { get; set; }
        public DbSet<ShopMediaModel> ShopMedia { get; set; }
        public DbSet<ShopReviewModel> ShopReview { get; set; }
        public DbSet<ShopLikeModel> ShopLike { get; set; }
        public DbSet<ShopQuestionModel> ShopQuestion { get; set; }
        public DbSet<ShopAnswerModel> ShopAnswer { get; set; }
        public DbSet<ShopCartModel> ShopCart { get; set; }
        public DbSet<ShopWishlistModel> ShopWishlist { get; set; }
        public DbSet<ShopBillingAddressModel> ShopBillingAddress { get; set; }
        public DbSet<ShopOrderModel> ShopOrder { get; set; }
        public DbSet<ShopOrderDetailModel> ShopOrderDetail { get; set; }
        public DbSet<ShopReturnModel> ShopReturn { get; set; }
    }
}
