/*
 * Keeps a member's shopping cart, wishlist and billing addresses, each call in its own context.
 * Cart rows are one per member, product, colour and size, and adding grows the matching row once
 * the variant's stock allows it. Reading the cart builds rows through Product_Repository's view
 * and stockOf helpers, then puts the cart's own id and quantity over them. Ownership is checked by
 * matching the member id in each lookup.
 */
using ActPal.Repository.Service_Provider;
using DBConnection;
using Models;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Commans;
using ViewModels.Products;

namespace ActPal.Repository.Comman
{
    /// <summary>A member's cart, wishlist and billing addresses.</summary>
    public class CartEvent_Repository
    {
        /// <summary>Adds the product in its colour and size (to the same row if there): "1", "0" when the stock is short.</summary>
        public string _addProductInCart(int memId, CartViewModel data)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Reusing the row for the same product, colour and size keeps one row per variant.
                // A row made here starts with Cart_ID 0.
                var cart = db.ShopCart.FirstOrDefault(c => c.Mem_ID == memId && c.Product_ID == data.Product_Id && c.Color_ID == data.ColorId && c.Size_ID == data.sizeId)
                    ?? new ShopCartModel { Mem_ID = memId, Product_ID = data.Product_Id, Color_ID = data.ColorId, Size_ID = data.sizeId };
                // The cast to int? lets Sum over no rows give null, which becomes 0, instead of
                // failing.
                int stock = db.ShopStock.Where(s => s.Product_ID == data.Product_Id && s.Color_ID == data.ColorId && s.Size_ID == data.sizeId).Sum(s => (int?)s.Quantity) ?? 0;
                // What is already in the cart counts: with 2 in the cart, 3 asked for and 4 in
                // stock, 5 > 4 answers "0" and nothing is saved.
                if (cart.Quantity + data.Quantity > stock)
                {
                    return "0";
                }
                // Cart_ID 0 means the row came from the fallback above and was never saved, so it
                // must be added before the save.
                if (cart.Cart_ID == 0)
                {
                    db.ShopCart.Add(cart);
                }
                cart.Quantity += data.Quantity;
                db.SaveChanges();
                return "1";
            }
        }

        /// <summary>The cart rows, by service provider.</summary>
        public List<CartViewModel> _getCartProducts(int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The join runs in memory and drops cart rows whose product no longer exists.
                return db.ShopCart.Where(c => c.Mem_ID == memId).ToList().Join(db.ShopProduct, c => c.Product_ID, p => p.Product_ID, (c, p) =>
                {
                    // stockOf picks the cart's colour and size when that stock row exists, or else
                    // the product's first stock row. In that case the row shows another variant's
                    // colour, size and price.
                    var row = Product_Repository.view<CartViewModel>(db, p, Product_Repository.stockOf(db, p.Product_ID, c.Color_ID, c.Size_ID));
                    row.Cart_Id = c.Cart_ID;
                    // view filled Quantity with the stock on hand; it is replaced here by the
                    // amount in the cart.
                    row.Quantity = c.Quantity;
                    return row;
                }).OrderBy(c => c.ServiceProvider_ID).ThenBy(c => c.Cart_Id).ToList();
            }
        }

        public string _removeCartProduct(int memId, int CartId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var cart = db.ShopCart.FirstOrDefault(c => c.Cart_ID == CartId && c.Mem_ID == memId);
                if (cart == null)
                {
                    return "0";
                }
                db.ShopCart.Remove(cart);
                db.SaveChanges();
                return "1";
            }
        }

        /// <summary>"1" added, "2" already there.</summary>
        public string _addProductInWishlist(int MemberId, int productId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // A product already on the list is not added twice, and "2" tells the caller so.
                if (db.ShopWishlist.Any(w => w.Mem_ID == MemberId && w.Product_ID == productId))
                {
                    return "2";
                }
                db.ShopWishlist.Add(new ShopWishlistModel { Mem_ID = MemberId, Product_ID = productId });
                db.SaveChanges();
                return "1";
            }
        }

        public List<ProductViewModel> _getWishlistProducts(int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var ids = db.ShopWishlist.Where(w => w.Mem_ID == memId).Select(w => w.Product_ID).ToList();
                // The ids are loaded first so that Contains becomes an IN list in SQL. An empty
                // sort key orders the result by name.
                return Product_Repository.list(db, db.ShopProduct.Where(p => ids.Contains(p.Product_ID)), "");
            }
        }

        public string _getWishlistProductsCount(int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.ShopWishlist.Count(w => w.Mem_ID == memId).ToString();
            }
        }

        /// <summary>The member's addresses, or only the one asked for.</summary>
        public List<ShopBillingAddressModel> _user_billing_address(int memId, int addressId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // addressId 0 answers all of the member's addresses. Another id answers that
                // address only if it is the member's.
                return db.ShopBillingAddress.Where(a => a.Mem_ID == memId && (addressId == 0 || a.Address_ID == addressId)).ToList();
            }
        }

        /// <summary>Answers the new address id, "-1" for a visitor.</summary>
        public string _addBillingAddress(BillingAddressViewModel data)
        {
            // Checked before the context is opened, so a visitor causes no database work.
            if (data.MemberId <= 0)
            {
                return "-1";
            }
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var address = db.ShopBillingAddress.Add(new ShopBillingAddressModel
                {
                    Mem_ID = data.MemberId,
                    Name = data.Name,
                    Address = data.Address,
                    Phone = data.Phone,
                    ZipCode = data.ZipCode,
                    Country_ID = data.CountryId,
                    State_ID = data.StateId,
                    City_ID = data.CityId
                });
                db.SaveChanges();
                return address.Address_ID.ToString();
            }
        }
    }
}
