/*
 * MVC controller for the storefront that turns browser requests into calls on product, cart,
 * review, question, filter, search and order repositories and passes the results to views, partial
 * views or plain string replies. Pages such as product details, cart, checkout and orders render a
 * shell view, and partial actions fill in pieces like colour, size, price, reviews and totals. The
 * signed-in member is read from Session["UserId"] in almost every user-specific action; a missing
 * entry converts to 0. Cart totals, order-detail totals and order placement each price lines by
 * the same DiscountType rule.
 */
using ActPal.Repository.Comman;
using ActPal.Repository.Service_Provider;
using ActPal.Repository.Shop;
using ViewModels.Commans;
using ViewModels.Products;
using ViewModels.ServiceProviders;
using System;
using System.Linq;
using System.Web.Mvc;

namespace ChatSystem.Controllers
{
    /// <summary>
    /// Every action builds a fresh repository instance per call and keeps no state of its own, so
    /// the only state shared between requests is the session's "UserId" entry.
    /// </summary>
    public class shopController : Controller
    {
        // GET: shop
        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// An id of 0 is used when the query string has none; the repository result becomes the
        /// view model unchanged.
        /// </summary>
        public ActionResult product_details(int id = 0)
        {
            var repository = new Product_Repository();
            return View(repository._GetProductDetailById(id));
        }
        /// <summary>
        /// The product id and the selected colour go into ViewBag so the partial can mark the
        /// current choice and build follow-up requests for that product.
        /// </summary>
        public ActionResult _product_color_details(int productId = 0, int selected = 0)
        {
            ViewBag.ProductId = productId;
            ViewBag.selected = selected;
            var repository = new Product_Repository();
            return PartialView(repository._get_product_color_details(productId));
        }
        /// <summary>
        /// The size list depends on the chosen colour; a ColorId of 0 is passed through to the
        /// repository as given.
        /// </summary>
        public ActionResult _product_Size_details(int productId, int ColorId = 0, int selected = 0)
        {
            ViewBag.selected = selected;
            var repository = new Product_Repository();
            return PartialView(repository._get_product_Size_details(productId, ColorId));
        }
        /// <summary>
        /// Returning a string lets MVC write the repository's quantity text straight into the
        /// response body, for use by client script rather than a view.
        /// </summary>
        public string _product_quantity_details(int productId, int ColorId, int SizeId)
        {
            var repository = new Product_Repository();
            return repository._getProductQuanitity(productId, ColorId, SizeId);
        }
        public ActionResult _product_price_details(int productId, int colorId, int sizeId)
        {
            var repository = new Product_Repository();
            return PartialView(repository._get_product_price_details(productId, colorId, sizeId));
        }
        public ActionResult _product_reviews(int id)
        {
            ViewBag.productId = id;
            var repository = new ReviewRatingEvent_Repository();
            return PartialView(repository._get_ReviewRatingByProductId(id));
        }
        /// <summary>
        /// The same category query used by the category page, with the optional sort key;
        /// totalRecords gives the partial the count of items in the list.
        /// </summary>
        public ActionResult _similar_products(int catId, string ctype = "", string sortBy = "")
        {
            var repository = new Product_Repository();
            var productsList = repository._getProductByCategory(catId, ctype, sortBy);
            ViewBag.totalRecords = productsList.Count();
            return PartialView(productsList);
        }
        public ActionResult _product_queries(int productId)
        {
            var repository = new Product_QuestionAnswer_Repository();
            return PartialView(repository._getProductQuestionById(productId));
        }
        public ActionResult _product_queries_answer(int QuestionId)
        {
            var repository = new Product_QuestionAnswer_Repository();
            return PartialView(repository.getQueriesAllAnswer(QuestionId));
        }
        public string _add_product_queries_answer(ProductQueriesAnswerViewModel data)
        {
            // Convert.ToInt32 turns a missing session entry into 0, so an anonymous caller falls
            // into the "-1" reply below and nothing is saved.
            data.MemId = Convert.ToInt32(Session["UserId"]);
            if (data.MemId > 0)
            {
                var repository = new Product_QuestionAnswer_Repository();
                return repository.addProductQueriesAnswer(data);
            }
            else
            {
                return "-1";
            }

        }
        public ActionResult cart()
        {
            return View();
        }
        /// <summary>
        /// Rebuilds the discounted cart total on every call from current product prices rather than
        /// from any price stored with the cart rows.
        /// </summary>
        public ActionResult _cart_products()
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            var repository = new CartEvent_Repository();
            var productsList = repository._getCartProducts(memId);
            double totalCost = 0;
            ViewBag.totalCartItem = productsList.Count();
            // Each cart line costs one extra price lookup for its product, colour and size
            // combination.
            for (int i = 0; i < productsList.Count; i++)
            {
                var data = new Product_Repository()._get_product_price_details(productsList[i].Product_Id, productsList[i].ColorId, productsList[i].sizeId);
                // DiscountType 2 subtracts Discount as a flat amount per unit, 1 subtracts
                // Discount as a percentage, and any other value keeps the full price; the unit
                // price is then multiplied by Quantity. Example: Price 200, Discount 10, Quantity
                // 3 gives 570 for type 2, 540 for type 1 and 600 otherwise.
                totalCost += Convert.ToDouble((data.DiscountType == 2 ? (data.Price - data.Discount) : ((data.DiscountType == 1) ? (data.Price - ((data.Price * data.Discount) / 100)) : data.Price)) * productsList[i].Quantity);
            }
            // Formatted to two decimals, so a total of 540 is shown as "540.00".
            ViewBag.totalDiscountCost = String.Format("{0:0.00}", totalCost);
            return PartialView(productsList);
        }
        /// <summary>
        /// The reply is "-1" both when the session has no user and when its id converts to 0 or
        /// less; otherwise the repository's own reply string is returned.
        /// </summary>
        public string addProductInCart(CartViewModel data)
        {
            if (Session["UserId"] != null)
            {
                int memId = Convert.ToInt32(Session["UserId"]);
                if (memId > 0)
                {
                    var repository = new CartEvent_Repository();
                    return repository._addProductInCart(memId, data);
                }
                else
                {
                    return "-1";
                }
            }
            else
            {
                return "-1";
            }
        }
        /// <summary>
        /// With no session user the count is requested for member id 0.
        /// </summary>
        public string getWishListCount()
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            var repository = new CartEvent_Repository();
            return repository._getWishlistProductsCount(memId);
        }
        /// <summary>
        /// Only checks that a session entry exists; its value is converted and used as the member
        /// id without a positive check.
        /// </summary>
        public string _addProductInWishlist(int productId)
        {
            if (Session["UserId"] != null)
            {
                int MemberId = Convert.ToInt32(Session["UserId"]);
                var repository = new CartEvent_Repository();
                return repository._addProductInWishlist(MemberId, productId);
            }
            else
            {
                return "-1";
            }
        }
        /// <summary>
        /// The wishlist page takes its product list as the view model; the member id is 0 when no
        /// one is signed in.
        /// </summary>
        public ActionResult wishlist()
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            var repository = new CartEvent_Repository();
            return View(repository._getWishlistProducts(memId));
        }
        public ActionResult _best_seller()
        {
            return PartialView();
        }
        public ActionResult _popular_product_slider()
        {
            var repository = new Product_Repository();
            return PartialView(repository._get_featured_products());
        }

        public ActionResult _featured_product_slider()
        {
            var repository = new Product_Repository();
            return PartialView(repository._get_featured_products());
        }
        /// <summary>
        /// The service provider id is not used in the query and is only passed to the partial
        /// through ViewBag; ColorId 0 is forwarded as given.
        /// </summary>
        public ActionResult _ProductMedia(int productId, string mediaType, int serviceProviderid, int ColorId = 0)
        {
            ViewBag.ServiceProviderId = serviceProviderid;
            var repository = new ProductEvents_Repository();
            return PartialView(repository._GetProductMedia(productId, mediaType, ColorId));
        }
        #region Checkout
        public ActionResult checkout()
        {
            return View();
        }

        /// <summary>
        /// The billing-address partial and the selected-address partial below make the same
        /// repository call and differ only in which partial view renders the result.
        /// </summary>
        public ActionResult _user_billing_address(int addressId = 0)
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            var repository = new CartEvent_Repository();
            return PartialView(repository._user_billing_address(memId, addressId));
        }
        public ActionResult _user_billing_selected_address(int addressId = 0)
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            var repository = new CartEvent_Repository();
            return PartialView(repository._user_billing_address(memId, addressId));
        }
        /// <summary>
        /// Country, state and city arrive as separately named form fields and overwrite the
        /// matching properties of the bound model before it is saved under the session member.
        /// </summary>
        public string _addBillingAddress(BillingAddressViewModel data, int Mem_CountryID, int Mem_StateID, int Mem_CityID)
        {
            data.CountryId = Mem_CountryID;
            data.StateId = Mem_StateID;
            data.CityId = Mem_CityID;
            data.MemberId = Convert.ToInt32(Session["UserId"]);
            var repository = new CartEvent_Repository();
            return repository._addBillingAddress(data);
        }
        #endregion Checkout

        #region Product_Filter
        //GET: shop/category
        public ActionResult category(string id = "", int catId = 0, string ctype = "")
        {
            // The route id (a category name) and the type string are kept for the view so its
            // partial requests can repeat the same filter.
            ViewBag.category = id;
            ViewBag.catId = catId;
            ViewBag.ctype = ctype;
            var repository = new Product_Repository();
            // The product list is used only to set totalRecords; the view receives no model, and
            // products are loaded later through the category-wise partial.
            var productsList = repository._getProductByCategory(catId, ctype, "");
            ViewBag.totalRecords = productsList.Count();
            return View();
        }
        public ActionResult _product_filter(int categoryId, string catType)
        {
            ViewBag.catId = categoryId;
            ViewBag.catType = catType;
            var repository = new Shop_Filter_Events_Repository();
            return PartialView(repository._getFilterByCategory(categoryId, catType));
        }
        public ActionResult _getFilterValues(int FilterId, int categoryId, string catType)
        {
            var repository = new Shop_Filter_Events_Repository();
            return PartialView(repository._getFilterValuesByCategory(FilterId, categoryId, catType));
        }

        /// <summary>
        /// Partial counterpart of the category page that does return the product list, now with a
        /// sort key applied.
        /// </summary>
        public ActionResult _category_wise_products(string id = "", int catId = 0, string ctype = "", string sortBy = "")
        {
            ViewBag.category = id;
            var repository = new Product_Repository();
            var productsList = repository._getProductByCategory(catId, ctype, sortBy);
            ViewBag.totalRecords = productsList.Count();
            return PartialView(productsList);
        }

        #endregion Product_Filter

        /// <summary>
        /// The member id comes from the session, so any value posted in the form for it is
        /// replaced.
        /// </summary>
        public string _submit_ProductRating(ReviewRatingViewModel data)
        {
            data.MemberId = Convert.ToInt32(Session["UserId"]); // session userId
            var repository = new ReviewRatingEvent_Repository();
            return repository._submit_Product_ReviewRating(data);
        }
        public string _add_product_question(ProductDiscussionViewModel data)
        {
            data.MemId = Convert.ToInt32(Session["UserId"]); // session userId
            var repository = new Product_QuestionAnswer_Repository();
            return repository._AddProductQuestion(data);
        }
        public ActionResult _getProductCategory()
        {
            var repository = new CategoryEvents_Repository();
            return PartialView(repository._getProductCategory());
        }

        #region Advance_Search
        /// <summary>
        /// catId 0 and ctype "cat" are fixed values for the search page, which the view can pass on
        /// to shared product partials.
        /// </summary>
        public ActionResult search(string s = "")
        {
            ViewBag.keyword = s;
            ViewBag.catId = 0;
            ViewBag.ctype = "cat";
            return View();
        }

        public ActionResult _search_data_by_keywords(string keyword = "", string sortBy = "")
        {
            var repository = new AdvanceSearchEvents_Repository();
            // Underscores in the keyword become spaces before searching, so "red_shoes" is
            // searched as "red shoes".
            return PartialView(repository._getProductByKeword(keyword.Replace("_", " "), sortBy));
        }
        #endregion Advance_Search

        /// <summary>
        /// Counts cart rows, not item quantities: two rows with quantities 3 and 1 give 2.
        /// </summary>
        public int _getCartCount()
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            var repository = new CartEvent_Repository();
            var productsList = repository._getCartProducts(memId);
            return productsList.Count();
        }
        /// <summary>
        /// The member id is passed with the cart row id, so the repository can match the row to the
        /// signed-in member.
        /// </summary>
        public string _removeCartProduct(int CartId)
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            var repository = new CartEvent_Repository();
            return repository._removeCartProduct(memId, CartId);
        }
        #region Checkout
        /// <summary>
        /// Builds the checkout summary from current prices; no model is passed, only ViewBag
        /// values.
        /// </summary>
        public ActionResult _order_calculation()
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            var repository = new CartEvent_Repository();
            var productsList = repository._getCartProducts(memId);
            // Despite the names, totalCost collects the discounted sum and totalDiscountCost
            // collects the undiscounted list-price sum.
            double totalCost = 0, totalDiscountCost = 0;
            ViewBag.totalCartItem = productsList.Count();
            for (int i = 0; i < productsList.Count; i++)
            {
                var data = new Product_Repository()._get_product_price_details(productsList[i].Product_Id, productsList[i].ColorId, productsList[i].sizeId);
                // Same per-unit discount rule as the cart partial: type 2 is a flat amount off,
                // type 1 a percentage off, any other type the full price.
                totalCost += Convert.ToDouble((data.DiscountType == 2 ? (data.Price - data.Discount) : ((data.DiscountType == 1) ? (data.Price - ((data.Price * data.Discount) / 100)) : data.Price)) * productsList[i].Quantity);
                // Undiscounted line value, Price times Quantity, used below as the gross total.
                totalDiscountCost += Convert.ToDouble(data.Price * productsList[i].Quantity);
            }
            // Example with one line, Price 200, Discount 10, type 1, Quantity 3: totalCost is
            // "600" (plain ToString, no fixed decimals), totalDiscount "60.00" and
            // totalDiscountCost "540.00".
            ViewBag.totalCost = totalDiscountCost.ToString();
            ViewBag.totalDiscount = String.Format("{0:0.00}", (totalDiscountCost - totalCost));
            ViewBag.totalDiscountCost = String.Format("{0:0.00}", totalCost);
            // The reward shown is 1% of the discounted total, so 540 gives "5.40".
            ViewBag.rewardAmount = String.Format("{0:0.00}", totalCost * 1 / 100);
            return PartialView();
        }

        public ActionResult payment(int addrId = 0)
        {
            ViewBag.AddressId = addrId;
            return View();
        }
        public ActionResult thankyou()
        {
            return View();
        }
        public ActionResult Error()
        {
            return View();
        }
        /// <summary>
        /// Turns the member's cart into orders, one order per run of consecutive cart lines from
        /// the same service provider, then empties the cart and redirects.
        /// </summary>
        public ActionResult orderConfirm(int addressId = 0, string paymentMode = "")
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            var repository = new CartEvent_Repository();
            var productsList = repository._getCartProducts(memId);
            // SPId 0 as the start value means the first line always opens a new order, provided
            // its ServiceProvider_ID is not 0.
            int SPId = 0;
            int OrderId = 0;
            for (int i = 0; i < productsList.Count; i++)
            {
                // Grouping follows list order: a new order id is generated whenever the provider
                // differs from the previous line's, so lines of one provider share an order only
                // when they are adjacent.
                if (SPId != productsList[i].ServiceProvider_ID)
                {
                    SPId = productsList[i].ServiceProvider_ID;
                    var Postrepository = new OrderManagement_Repository();
                    var productRepository = new Product_Repository();
                    OrderViewModal data = new OrderViewModal();
                    data.MemId = memId;
                    data.ServiceProviderId = SPId;
                    data.AddressId = addressId;
                    data.PaymentMethod = paymentMode;
                    // The order header holds member, provider, address and payment mode; the
                    // returned id is kept in OrderId for following lines of the same provider.
                    OrderId = Postrepository._generateOrderId(data);
                    OrderDetailViewModal orderDetail = new OrderDetailViewModal();
                    orderDetail.OrderId = OrderId;
                    orderDetail.ProductId = productsList[i].Product_Id;
                    var priceDetails = productRepository._get_product_price_details(productsList[i].Product_Id, productsList[i].ColorId, productsList[i].sizeId);
                    orderDetail.Price = priceDetails.Price;
                    orderDetail.Discount = priceDetails.Discount;
                    orderDetail.DiscountType = priceDetails.DiscountType;
                    orderDetail.ColorId = productsList[i].ColorId;
                    orderDetail.sizeId = productsList[i].sizeId;
                    orderDetail.Quantity = productsList[i].Quantity;
                    orderDetail.RewardPoint = 0;
                    // Each detail row stores the price, discount and discount type current at
                    // checkout, which the order-detail view later totals.
                    Postrepository._addProductInOrderDetail(orderDetail);
                }
                else
                {
                    // A line from the same provider as the previous one is added under the OrderId
                    // already generated.
                    var Postrepository = new OrderManagement_Repository();
                    var productRepository = new Product_Repository();
                    OrderDetailViewModal orderDetail = new OrderDetailViewModal();
                    var priceDetails = productRepository._get_product_price_details(productsList[i].Product_Id, productsList[i].ColorId, productsList[i].sizeId);
                    orderDetail.OrderId = OrderId;
                    orderDetail.ProductId = productsList[i].Product_Id;
                    orderDetail.Price = priceDetails.Price;
                    orderDetail.Discount = priceDetails.Discount;
                    orderDetail.DiscountType = priceDetails.DiscountType;
                    orderDetail.ColorId = productsList[i].ColorId;
                    orderDetail.sizeId = productsList[i].sizeId;
                    orderDetail.Quantity = productsList[i].Quantity;
                    orderDetail.RewardPoint = 0;
                    Postrepository._addProductInOrderDetail(orderDetail);
                }
            }
            var orderRepository = new OrderManagement_Repository();
            // OrderId stays 0 when the cart was empty, so an empty cart leads to the Error page
            // and the cart-emptying call is skipped.
            if (OrderId != 0)
            {
                orderRepository._makeEmptyCart(memId);
                Response.Redirect("/shop/thankyou");
            }
            else
            {
                Response.Redirect("/shop/Error");
            }

            return View();
        }

        #endregion

        #region user_Orders

        public ActionResult orders()
        {
            return View();
        }

        public ActionResult _orders()
        {
            int MemId = Convert.ToInt32(Session["UserId"]);
            var repository = new OrderManagement_Repository();
            return PartialView(repository._getOrderListOfMember(MemId));
        }
        /// <summary>
        /// EntryDate is only formatted for display, e.g. "05 Mar 2021" style "dd MMM yyyy".
        /// </summary>
        public ActionResult _ordersDetail(int OrderId, int AddressId, DateTime EntryDate)
        {
            ViewBag.EntryDate = EntryDate.ToString("dd MMM yyyy");
            ViewBag.AddressId = AddressId;
            ViewBag.OrderId = OrderId;
            var repository = new OrderManagement_Repository();
            // The session member id is passed along with the order id when loading the lines.
            var productsList = repository._getOrderDetailByOrderId(OrderId, Convert.ToInt32(Session["UserId"]));
            double totalCost = 0, totalDiscountCost = 0;
            for (int i = 0; i < productsList.Count(); i++)
            {
                // Uses the price, discount and type stored on each order line at checkout, not
                // current product prices, with the same flat/percentage rule as the cart.
                totalCost += Convert.ToDouble(((productsList[i].DiscountType == 2) ? (productsList[i].Price - productsList[i].Discount) : (((productsList[i].DiscountType == 1) ? (productsList[i].Price - ((productsList[i].Price * productsList[i].Discount) / 100)) : productsList[i].Price))) * productsList[i].Quantity);
                totalDiscountCost += Convert.ToDouble(productsList[i].Price * productsList[i].Quantity);
            }
            ViewBag.totalDiscountCost = String.Format("{0:0.00}", totalCost);
            // Reward is 1% of the discounted order total, formatted to two decimals.
            ViewBag.rewardAmount = String.Format("{0:0.00}", totalCost * 1 / 100);
            return PartialView(productsList);
        }

        #endregion

        /// <summary>
        /// The average comes back from the repository into ViewBag; no model is passed to the
        /// partial.
        /// </summary>
        public ActionResult _average_rating(int ProductId = 0)
        {
            var repository = new ReviewRatingEvent_Repository();
            ViewBag.averageRating = repository._get_average_rating(ProductId);
            return PartialView();
        }
        public int _get_TotalCommentOnProduct(int ProductId = 0)
        {
            var repository = new Product_QuestionAnswer_Repository();
            return repository._getTotalCommentOnProduct(ProductId);
        }
        public string _addProductLike(ReviewRatingViewModel data)
        {
            data.MemberId = Convert.ToInt32(Session["UserId"]); // session userId
            var repository = new ReviewRatingEvent_Repository();
            return repository._addProductLike(data);
        }
        /// <summary>
        /// The member id is passed as well as the product id, so the reply can depend on who is
        /// asking.
        /// </summary>
        public string getTotalLikeByProdId(int productId)
        {
            int memId = Convert.ToInt32(Session["UserId"]);
            var repository = new ReviewRatingEvent_Repository();
            return repository.getTotalLikeByProdId(productId, memId);
        }

        #region Return_Product

        /// <summary>
        /// Looks up the member's lines for one order and picks out one product for a return form.
        /// </summary>
        public ActionResult _product_short_info(int orderId, int productId)
        {

            var repository = new OrderManagement_Repository();
            var data = repository._getOrderDetailByOrderId(orderId, Convert.ToInt32(Session["UserId"]));
            // Linear scan that returns the first line with a matching product id; if the same
            // product appears on two lines, only the first is shown.
            foreach (var item in data)
            {
                if (item.ProductId == productId)
                {
                    return PartialView(item);
                }
            }
            // When the order has no line for that product, the partial renders with no model.
            return PartialView();
        }

        /// <summary>
        /// The repository result is turned into a string reply, and the session member id is passed
        /// separately from the posted model.
        /// </summary>
        public string _addProductReturnRequest(ReturnProductViewModel data)
        {
            var repository = new OrderManagement_Repository();
            return repository._addProductReturnRequest(data, Convert.ToInt32(Session["UserId"])).ToString();
        }

        #endregion
    }
}
