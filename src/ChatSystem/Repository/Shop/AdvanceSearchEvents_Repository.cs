/*
 * Finds shop products whose name or description contains a keyword, ignoring case, and passes the
 * query and sort key to Product_Repository.list while the context is still open.
 */
using ActPal.Repository.Service_Provider;
using DBConnection;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Products;

namespace ActPal.Repository.Shop
{
    public class AdvanceSearchEvents_Repository
    {
        /// <summary>Products whose name or description holds the keyword (any case).</summary>
        public List<ProductViewModel> _getProductByKeword(string keyword, string sortBy)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // A null keyword throws here; a null name or description counts as empty.
                string k = keyword.ToLower();
                return Product_Repository.list(db, db.ShopProduct.Where(p => (p.Name ?? "").ToLower().Contains(k) || (p.Description ?? "").ToLower().Contains(k)), sortBy);
            }
        }
    }
}
