using DBConnection;
using Models;
using System.Collections.Generic;
using System.Linq;

namespace ActPal.Repository.Service_Provider
{
    public class ProductEvents_Repository
    {
        /// <summary>Media of a product ("image"/"video") of one colour plus those of every colour.</summary>
        public List<ShopMediaModel> _GetProductMedia(int productId, string mediaType, int ColorId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.ShopMedia.Where(m => m.Product_ID == productId && m.MediaType == mediaType && (ColorId == 0 || m.Color_ID == 0 || m.Color_ID == ColorId)).ToList();
            }
        }
    }
}
