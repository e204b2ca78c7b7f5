/*
 * Defines the shop: a two-level category tree with filters and their values, and products priced
 * per colour and size in stock rows, with media, reviews, likes, and questions with answers. It
 * also covers the buying flow from cart and wishlist through billing address and order to order
 * lines and returns. Rows link only through int ids, and colour and size are lookup rows shared by
 * all products.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models
{
    /// <summary>Parent_ID 0: a main category (ctype "cat"); else a sub category (ctype "subcat").</summary>
    public class ShopCategoryModel
    {
        [Key]
        public int Category_ID { get; set; }
        /// <summary>
        /// Example: a category with Parent_ID 0 is a main category; one with Parent_ID 3 is a sub
        /// category of category 3.
        /// </summary>
        public int Parent_ID { get; set; }
        public string Name { get; set; }
    }

    public class ShopFilterModel
    {
        [Key]
        public int Filter_ID { get; set; }
        public int Category_ID { get; set; }
        public string Name { get; set; }
    }

    public class ShopFilterValueModel
    {
        [Key]
        public int FilterValue_ID { get; set; }
        public int Filter_ID { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A product sold by a service provider (the member Mem_ID).</summary>
    public class ShopProductModel
    {
        [Key]
        public int Product_ID { get; set; }
        public int Mem_ID { get; set; }
        public int Category_ID { get; set; }
        /// <summary>
        /// The product stores both levels of the category tree, in separate columns.
        /// </summary>
        public int SubCategory_ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Products carry no price here; price and quantity live in ShopStockModel per colour and
        /// size.
        /// </summary>
        public bool IsFeatured { get; set; }
        public DateTime EntryDate { get; set; }
    }

    public class ShopColorModel
    {
        [Key]
        public int Color_ID { get; set; }
        public string Name { get; set; }
    }

    public class ShopSizeModel
    {
        [Key]
        public int Size_ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Stock and price of a product in one colour and size; DiscountType 1 percent, 2 amount.</summary>
    public class ShopStockModel
    {
        [Key]
        public int Stock_ID { get; set; }
        public int Product_ID { get; set; }
        public int Color_ID { get; set; }
        public int Size_ID { get; set; }
        /// <summary>
        /// One stock row per product, colour and size; cart and order lines carry the same three
        /// ids.
        /// </summary>
        public int Quantity { get; set; }
        /// <summary>
        /// EF6's default mapping stores decimal as decimal(18,2), so Price and Discount keep two
        /// places.
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// Example: Discount 10 reads as 10 percent of Price with DiscountType 1, and as an amount
        /// of 10 with DiscountType 2.
        /// </summary>
        public decimal Discount { get; set; }
        public int DiscountType { get; set; }
    }

    /// <summary>MediaType "image" or "video"; Color_ID 0 for every colour.</summary>
    public class ShopMediaModel
    {
        [Key]
        public int Media_ID { get; set; }
        public int Product_ID { get; set; }
        /// <summary>
        /// Example: Color_ID 0 shows the media with every colour of the product, while Color_ID 4
        /// shows it only with colour 4.
        /// </summary>
        public int Color_ID { get; set; }
        public string MediaType { get; set; }
        public string Path { get; set; }
    }

    public class ShopReviewModel
    {
        [Key]
        public int Review_ID { get; set; }
        public int Product_ID { get; set; }
        public int Mem_ID { get; set; }
        /// <summary>
        /// An int with no range attribute; nothing here bounds the rating.
        /// </summary>
        public int Rating { get; set; }
        public string Review { get; set; }
        public DateTime EntryDate { get; set; }
    }

    public class ShopLikeModel
    {
        [Key]
        public int Like_ID { get; set; }
        public int Product_ID { get; set; }
        public int Mem_ID { get; set; }
    }

    public class ShopQuestionModel
    {
        [Key]
        public int Question_ID { get; set; }
        public int Product_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Question { get; set; }
        public DateTime EntryDate { get; set; }
    }

    public class ShopAnswerModel
    {
        [Key]
        public int Answer_ID { get; set; }
        public int Question_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Answer { get; set; }
        public DateTime EntryDate { get; set; }
    }

    public class ShopCartModel
    {
        [Key]
        public int Cart_ID { get; set; }
        public int Mem_ID { get; set; }
        public int Product_ID { get; set; }
        public int Color_ID { get; set; }
        public int Size_ID { get; set; }
        /// <summary>
        /// A cart row holds one product in one colour and size with its quantity, but no price.
        /// </summary>
        public int Quantity { get; set; }
    }

    public class ShopWishlistModel
    {
        [Key]
        public int Wishlist_ID { get; set; }
        public int Mem_ID { get; set; }
        public int Product_ID { get; set; }
    }

    public class ShopBillingAddressModel
    {
        [Key]
        public int Address_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string ZipCode { get; set; }
        public int Country_ID { get; set; }
        public int State_ID { get; set; }
        public int City_ID { get; set; }
    }

    /// <summary>One order of a member from one service provider.</summary>
    public class ShopOrderModel
    {
        [Key]
        public int Order_ID { get; set; }
        public int Mem_ID { get; set; }
        /// <summary>
        /// Example: a cart with products from two service providers takes two orders, since an
        /// order names one provider.
        /// </summary>
        public int ServiceProvider_ID { get; set; }
        public int Address_ID { get; set; }
        public string PaymentMethod { get; set; }
        public DateTime EntryDate { get; set; }
    }

    public class ShopOrderDetailModel
    {
        [Key]
        public int OrderDetail_ID { get; set; }
        public int Order_ID { get; set; }
        public int Product_ID { get; set; }
        public int Color_ID { get; set; }
        public int Size_ID { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// The order line has its own Price, Discount and DiscountType columns, so later changes to
        /// ShopStock rows do not alter a placed order's line.
        /// </summary>
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public int DiscountType { get; set; }
        public int RewardPoint { get; set; }
    }

    public class ShopReturnModel
    {
        [Key]
        public int Return_ID { get; set; }
        /// <summary>
        /// A return names the order and the product, with the quantity returned and a free-text
        /// reason.
        /// </summary>
        public int Order_ID { get; set; }
        public int Product_ID { get; set; }
        public int Quantity { get; set; }
        public string Reason { get; set; }
        public DateTime EntryDate { get; set; }
    }
}
