using DBConnection;
using Models;
using System.Collections.Generic;
using System.Linq;

namespace ActPal.Repository.Shop
{
    public class CategoryEvents_Repository
    {
        /// <summary>Every category, main ones (Parent_ID 0) first, by name.</summary>
        public List<ShopCategoryModel> _getProductCategory()
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.ShopCategory.OrderBy(c => c.Parent_ID).ThenBy(c => c.Name).ToList();
            }
        }
    }
}
