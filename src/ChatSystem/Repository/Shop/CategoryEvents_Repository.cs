/*
 * Lists every shop category sorted by Name, loaded with ToList before the context is disposed.
 */
using DBConnection;
using Models;
using System.Collections.Generic;
using System.Linq;

namespace ActPal.Repository.Shop
{
    public class CategoryEvents_Repository
    {
        /// <summary>Every category by name.</summary>
        public List<ShopCategoryModel> _getProductCategory()
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.ShopCategory.OrderBy(c => c.Name).ToList();
            }
        }
    }
}
