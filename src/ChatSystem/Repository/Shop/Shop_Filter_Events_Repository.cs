/*
 * Picks the filters of a shop category, first resolving a sub category to its parent, and lists
 * the values of one filter.
 */
using DBConnection;
using Models;
using System.Collections.Generic;
using System.Linq;

namespace ActPal.Repository.Shop
{
    /// <summary>Filters belong to a main category; a sub category ("subcat") has those of its parent.</summary>
    public class Shop_Filter_Events_Repository
    {
        public List<ShopFilterModel> _getFilterByCategory(int categoryId, string catType)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Only catType "subcat" is looked up; any other value, null included, uses
                // categoryId as is. An unknown sub category id yields 0, so the filters of
                // category 0 are returned.
                int main = catType == "subcat" ? db.ShopCategory.Where(c => c.Category_ID == categoryId).Select(c => c.Parent_ID).FirstOrDefault() : categoryId;
                return db.ShopFilter.Where(f => f.Category_ID == main).OrderBy(f => f.Name).ToList();
            }
        }

        public List<ShopFilterValueModel> _getFilterValuesByCategory(int FilterId, int categoryId, string catType)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Values come back in store order, unlike the filters above, which are sorted by
                // Name.
                return db.ShopFilterValue.Where(v => v.Filter_ID == FilterId).ToList();
            }
        }
    }
}
