/*
 * Data carriers for the shop: products, cart rows, billing addresses, reviews, product questions
 * and answers, orders, order lines and returns. The using of ViewModels.Products lets
 * CartViewModel in ViewModels.Commans derive from ProductViewModel, so a cart row carries every
 * product field plus Cart_Id. None of these types compute anything; FinalPrice and the other
 * values are filled by the code that builds them.
 */
using System;
using ViewModels.Products;

namespace ViewModels.Products
{
    /// <summary>A product in one colour and size (its stock row): price, discount (type 1 percent, 2 amount), final price.</summary>
    public class ProductViewModel
    {
        public int Product_Id { get; set; }
        public int ServiceProvider_ID { get; set; }
        public string ServiceProviderName { get; set; }
        public int SubCategoryId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public DateTime EntryDate { get; set; }
        public int ColorId { get; set; }
        public string ColorName { get; set; }
        public int sizeId { get; set; }
        public string SizeName { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Money is decimal, so amounts keep exact base-10 cents with no binary rounding.
        /// </summary>
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public int DiscountType { get; set; }
        public decimal FinalPrice { get; set; }
    }
}

namespace ViewModels.Commans
{
    /// <summary>A cart row: the product in its colour and size, Quantity ordered.</summary>
    public class CartViewModel : ProductViewModel
    {
        /// <summary>
        /// Cart_Id identifies the cart row; the inherited Product_Id, ColorId and sizeId name the
        /// product, colour and size that were put in the cart.
        /// </summary>
        public int Cart_Id { get; set; }
    }

    public class BillingAddressViewModel
    {
        public int MemberId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string ZipCode { get; set; }
        public int CountryId { get; set; }
        public int StateId { get; set; }
        public int CityId { get; set; }
    }

    public class ReviewRatingViewModel
    {
        public int ProductId { get; set; }
        public int MemberId { get; set; }
        public string MemberName { get; set; }
        /// <summary>
        /// No range is enforced on Rating here.
        /// </summary>
        public int Rating { get; set; }
        public string Review { get; set; }
        public DateTime EntryDate { get; set; }
    }

    public class ProductDiscussionViewModel
    {
        /// <summary>
        /// _getProductQuestionById fills only QuestionId, MemberName and Question;
        /// _AddProductQuestion reads ProductId, MemId and Question and refuses a MemId of 0 or
        /// below.
        /// </summary>
        public int QuestionId { get; set; }
        public int ProductId { get; set; }
        public int MemId { get; set; }
        public string MemberName { get; set; }
        public string Question { get; set; }
    }

    public class ProductQueriesAnswerViewModel
    {
        /// <summary>
        /// addProductQueriesAnswer reads QuestionId, MemId and Answer; getQueriesAllAnswer fills
        /// only MemberName and Answer.
        /// </summary>
        public int QuestionId { get; set; }
        public int MemId { get; set; }
        public string MemberName { get; set; }
        public string Answer { get; set; }
    }
}

namespace ViewModels.ServiceProviders
{
    public class OrderViewModal
    {
        public int OrderId { get; set; }
        public int MemId { get; set; }
        public int ServiceProviderId { get; set; }
        public string ServiceProviderName { get; set; }
        public int AddressId { get; set; }
        public string PaymentMethod { get; set; }
        public DateTime EntryDate { get; set; }
    }

    /// <summary>
    /// Repeats the price, discount and final price fields of ProductViewModel without deriving from
    /// it, so a change to one type is not carried to the other.
    /// </summary>
    public class OrderDetailViewModal
    {
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public int ColorId { get; set; }
        public string ColorName { get; set; }
        public int sizeId { get; set; }
        public string SizeName { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public int DiscountType { get; set; }
        public decimal FinalPrice { get; set; }
        public int RewardPoint { get; set; }
    }

    public class ReturnProductViewModel
    {
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public string Reason { get; set; }
    }
}
