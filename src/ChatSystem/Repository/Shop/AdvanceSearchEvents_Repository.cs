using ActPal.Repository.Service_Provider;
using DBConnection;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Products;

namespace ActPal.Repository.Shop
{
    public class AdvanceSearchEvents_Repository
    {
        /// <summary>Products whose name, description or category holds the keyword (any case).</summary>
        public List<ProductViewModel> _getProductByKeword(string keyword, string sortBy)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                string k = (keyword ?? "").Trim().ToLower();
                var cats = db.ShopCategory.Where(c => (c.Name ?? "").ToLower().Contains(k)).Select(c => c.Category_ID).ToList();
                return Product_Repository.list(db, db.ShopProduct.Where(p => (p.Name ?? "").ToLower().Contains(k)
                    || (p.Description ?? "").ToLower().Contains(k) || cats.Contains(p.Category_ID) || cats.Contains(p.SubCategory_ID)), sortBy);
            }
        }
    }
}
