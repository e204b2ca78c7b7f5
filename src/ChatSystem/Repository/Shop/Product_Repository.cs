/*
 * Builds product view rows for detail pages, category and featured lists, wishlists and carts.
 * Every row comes from view, which pairs one product with one stock row chosen by stockOf, adds
 * the provider's name, an image, and colour and size names, and prices the row through finalPrice.
 * list builds rows this way and sorts them in memory, because FinalPrice is computed in C#.
 */
using DBConnection;
using Models;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Products;

namespace ActPal.Repository.Service_Provider
{
    /// <summary>Products of service providers. ctype "subcat" matches the sub category, else the category;
    /// sortBy "price", "price_desc", "new", else by name.</summary>
    public class Product_Repository
    {
        public ProductViewModel _GetProductDetailById(int id)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return list(db, db.ShopProduct.Where(p => p.Product_ID == id), "").FirstOrDefault();
            }
        }

        public List<ProductViewModel> _get_product_color_details(int productId)
        {
            // One row per colour. Stock rows come sorted by Stock_ID and grouping keeps that
            // order, so each colour is shown by its first stock row.
            return stockRows(productId, 0).GroupBy(s => s.ColorId).Select(g => g.First()).ToList();
        }

        public List<ProductViewModel> _get_product_Size_details(int productId, int ColorId)
        {
            return stockRows(productId, ColorId);
        }

        public string _getProductQuanitity(int productId, int ColorId, int SizeId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The int? cast makes no matching stock row answer 0 instead of failing.
                return (db.ShopStock.Where(s => s.Product_ID == productId && s.Color_ID == ColorId && s.Size_ID == SizeId).Sum(s => (int?)s.Quantity) ?? 0).ToString();
            }
        }

        /// <summary>Price of the colour and size, else of the first stocked variant.</summary>
        public ProductViewModel _get_product_price_details(int productId, int colorId, int sizeId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var p = db.ShopProduct.Find(productId);
                // An unknown product answers an empty view model rather than null.
                return p == null ? new ProductViewModel() : view<ProductViewModel>(db, p, stockOf(db, productId, colorId, sizeId));
            }
        }

        public List<ProductViewModel> _getProductByCategory(int catId, string ctype, string sortBy)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // catId 0 means every product; otherwise ctype decides whether the sub category or
                // the category column is compared.
                return list(db, db.ShopProduct.Where(p => catId == 0 || (ctype == "subcat" ? p.SubCategory_ID : p.Category_ID) == catId), sortBy);
            }
        }

        public List<ProductViewModel> _get_featured_products()
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return list(db, db.ShopProduct.Where(p => p.IsFeatured), "new");
            }
        }

        List<ProductViewModel> stockRows(int productId, int colorId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var p = db.ShopProduct.Find(productId);
                return db.ShopStock.Where(s => s.Product_ID == productId && (colorId == 0 || s.Color_ID == colorId))
                    .OrderBy(s => s.Stock_ID).ToList().Select(s => view<ProductViewModel>(db, p, s)).ToList();
            }
        }

        internal static ShopStockModel stockOf(ChatSystemEntites db, int productId, int colorId, int sizeId)
        {
            // The sort key is 0 for the exact variant and 1 otherwise, so the exact variant wins
            // when present. Take rows (Stock_ID 1: colour 5, size 1) and (Stock_ID 2: colour 3,
            // size 2): asking for 3/2 gives row 2, and asking for 9/9 gives row 1. A product with
            // no stock row gets a blank row with zero price.
            return db.ShopStock.Where(s => s.Product_ID == productId)
                .OrderBy(s => s.Color_ID == colorId && s.Size_ID == sizeId ? 0 : 1).ThenBy(s => s.Stock_ID)
                .FirstOrDefault() ?? new ShopStockModel { Product_ID = productId };
        }

        internal static List<ProductViewModel> list(ChatSystemEntites db, IEnumerable<ShopProductModel> products, string sortBy)
        {
            // Colour and size 0 ask for no variant in particular, so a product is shown by its
            // lowest-id stock row unless a row is stored with colour 0 and size 0.
            var rows = products.ToList().Select(p => view<ProductViewModel>(db, p, stockOf(db, p.Product_ID, 0, 0)));
            // Any sortBy other than the three named keys, "" included, sorts by name.
            return (sortBy == "price" ? rows.OrderBy(p => p.FinalPrice) : sortBy == "price_desc" ? rows.OrderByDescending(p => p.FinalPrice)
                : sortBy == "new" ? rows.OrderByDescending(p => p.EntryDate) : rows.OrderBy(p => p.Name)).ToList();
        }

        internal static T view<T>(ChatSystemEntites db, ShopProductModel p, ShopStockModel s) where T : ProductViewModel, new()
        {
            return new T
            {
                Product_Id = p.Product_ID,
                ServiceProvider_ID = p.Mem_ID,
                ServiceProviderName = memberName(db, p.Mem_ID),
                SubCategoryId = p.SubCategory_ID,
                Name = p.Name,
                Description = p.Description,
                Image = db.ShopMedia.Where(m => m.Product_ID == p.Product_ID && m.MediaType == "image")
                    .OrderBy(m => m.Color_ID == s.Color_ID ? 0 : 1).Select(m => m.Path).FirstOrDefault(),
                EntryDate = p.EntryDate,
                ColorId = s.Color_ID,
                ColorName = db.ShopColor.Find(s.Color_ID)?.Name,
                sizeId = s.Size_ID,
                SizeName = db.ShopSize.Find(s.Size_ID)?.Name,
                Quantity = s.Quantity,
                Price = s.Price,
                Discount = s.Discount,
                DiscountType = s.DiscountType,
                FinalPrice = finalPrice(s.Price, s.Discount, s.DiscountType)
            };
        }

        internal static decimal finalPrice(decimal price, decimal discount, int discountType)
        {
            // Type 1 takes a percentage off, type 2 a fixed amount, and any other type nothing.
            // Price 200 with discount 15 gives 170 for type 1 and 185 for type 2.
            return discountType == 2 ? price - discount : discountType == 1 ? price - price * discount / 100 : price;
        }

        internal static string memberName(ChatSystemEntites db, int memId)
        {
            // Null when the member has no profile row.
            return db.UserProfile.Where(u => u.Mem_ID == memId).Select(u => u.Mem_Name + " " + u.Mem_LName).FirstOrDefault();
        }
    }
}
