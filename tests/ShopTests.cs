/*
 * Tests the shop against seeded products, providers and stock: product pages and variants,
 * reviews, likes, questions, cart, wishlist, browsing, search and checkout. Rows filters stored
 * rows by one integer field. Add posts a cart line, and Address posts a billing address whose
 * reply is the id that payment and orderConfirm take. Before checks that one text appears ahead of
 * another on a page, which is how sort order is tested. Logged-out browsers are used for read-only
 * pages and for A_visitor_gets_minus_one.
 */
using System.Globalization;
using System.Text.Json;
using Xunit;

namespace ChatSystem.Tests;

[Collection("site")]
public class ShopTests
{
    static JsonElement[] Rows(string type, string key, int value) => MemberTests.Rows(type, r => r.GetProperty(key).GetInt32() == value);

    static string Add(Member m, int product, int color, int size, int quantity = 1) =>
        m.Web.PostText("/shop/addProductInCart", ("Product_Id", product + ""), ("ColorId", color + ""), ("sizeId", size + ""), ("Quantity", quantity + ""));

    static string Address(Member m, string address) =>
        m.Web.PostText("/shop/_addBillingAddress", ("Name", m.Name), ("Address", address), ("Phone", "123"), ("ZipCode", "999"),
            ("Mem_CountryID", "1"), ("Mem_StateID", "2"), ("Mem_CityID", "3"));

    /// <summary>
    /// Fails when first is missing. It also fails when second is missing, because IndexOf then
    /// gives -1 and no index is below it.
    /// </summary>
    static void Before(string page, string first, string second) => Assert.True(page.IndexOf(first) >= 0 && page.IndexOf(first) < page.IndexOf(second), first + " before " + second);

    [Fact]
    public void Product_page_shows_price_variants_media_rating_questions_and_similar_products()
    {
        using var web = new Browser();
        string page = web.Text("/shop/product_details?id=2");
        // The checked texts include the discount label, the price after the discount, a colour,
        // the stock of the shown variant, and a similar product.
        foreach (var s in new[] { "Slim Jeans", "5.00 off", "45.00", "Black", "id=\"stock\">4<", "Rating:", "Questions (", "Straight Jeans", "/Content/shop/product.png" })
            Assert.Contains(s, page);
        Assert.Contains("No such product", web.Text("/shop/product_details?id=999"));
    }

    [Fact]
    public void Stock_and_price_go_by_colour_and_size()
    {
        using var web = new Browser();
        // Stock is kept per colour and size: 10 for colour 1 with size 1, and 0 for size 3.
        Assert.Equal("10", web.Text("/shop/_product_quantity_details?productId=1&ColorId=1&SizeId=1"));
        Assert.Equal("0", web.Text("/shop/_product_quantity_details?productId=1&ColorId=1&SizeId=3"));
        // For colour 2, an out-of-stock size is labelled but not offered as an option.
        string sizes = web.Text("/shop/_product_Size_details?productId=1&ColorId=2");
        Assert.Contains("M (out of stock)", sizes);
        Assert.DoesNotContain("value=\"1\"", sizes);
        Assert.DoesNotContain("Black", web.Text("/shop/_product_color_details?productId=1"));
        Assert.Contains("19.80", web.Text("/shop/_product_price_details?productId=1&colorId=2&sizeId=3"));
        using var m = Member.LoggedIn();
        // Adding checks the stock of that variant: a quantity of 4 is refused with 0, and 3 is
        // accepted with 1.
        Assert.Equal("0", Add(m, 1, 2, 3, 4));
        Assert.Equal("1", Add(m, 1, 2, 3, 3));
    }

    [Fact]
    public void A_member_reviews_once_and_likes_a_product()
    {
        using var m = Member.LoggedIn();
        string first = Guid.NewGuid().ToString("N"), second = Guid.NewGuid().ToString("N");
        // A second review by the same member replaces the first.
        Assert.Equal("1", m.Web.PostText("/shop/_submit_ProductRating", ("ProductId", "2"), ("Rating", "5"), ("Review", first)));
        Assert.Equal("1", m.Web.PostText("/shop/_submit_ProductRating", ("ProductId", "2"), ("Rating", "2"), ("Review", second)));
        string reviews = m.Web.Text("/shop/_product_reviews?id=2");
        Assert.Contains(second, reviews);
        Assert.DoesNotContain(first, reviews);
        // The expected average is computed from all stored reviews of product 2, rounded to one
        // decimal, and printed with a point whatever the machine culture.
        double average = Math.Round(Rows("ShopReviewModel", "Product_ID", 2).Average(r => r.GetProperty("Rating").GetInt32()), 1);
        Assert.Contains("Rating: " + average.ToString(CultureInfo.InvariantCulture) + " /", m.Web.Text("/shop/_average_rating?ProductId=2"));

        // The like total reply is count,flag. Liking replies with the new count and sets the flag
        // to 1; liking again takes the like back.
        int likes = int.Parse(m.Web.Text("/shop/getTotalLikeByProdId?productId=2").Split(',')[0]);
        Assert.Equal(likes + 1 + "", m.Web.PostText("/shop/_addProductLike", ("ProductId", "2"), ("MemberId", m.Id + "")));
        Assert.Equal(likes + 1 + ",1", m.Web.Text("/shop/getTotalLikeByProdId?productId=2"));
        Assert.Equal(likes + "", m.Web.PostText("/shop/_addProductLike", ("ProductId", "2"), ("MemberId", m.Id + "")));
    }

    [Fact]
    public void A_member_asks_and_answers_questions_on_a_product()
    {
        using var m = Member.LoggedIn();
        string question = Guid.NewGuid().ToString("N"), answer = Guid.NewGuid().ToString("N");
        int comments = int.Parse(m.Web.Text("/shop/_get_TotalCommentOnProduct?ProductId=3"));
        // The question reply is the new question id; the answer reply is non-zero.
        string id = m.Web.PostText("/shop/_add_product_question", ("ProductId", "3"), ("Question", question));
        Assert.True(int.Parse(id) > 0);
        Assert.NotEqual("0", m.Web.PostText("/shop/_add_product_queries_answer", ("QuestionId", id), ("Answer", answer)));
        Assert.Contains(question, m.Web.Text("/shop/_product_queries?productId=3"));
        Assert.Contains(answer, m.Web.Text("/shop/_product_queries_answer?QuestionId=" + id));
        // The comment total counts questions and answers, so it rises by 2.
        Assert.Equal(comments + 2 + "", m.Web.Text("/shop/_get_TotalCommentOnProduct?ProductId=3"));
    }

    [Fact]
    public void The_cart_totals_percent_and_amount_discounts_and_removes_a_product()
    {
        using var m = Member.LoggedIn();
        // Adding the same product, colour and size again joins the existing line: quantity 2 plus
        // 1 gives 3 x 18.00. Two distinct lines give a count of 2.
        Assert.Equal("1", Add(m, 1, 1, 1, 2));
        Assert.Equal("1", Add(m, 2, 2, 2));
        Assert.Equal("1", Add(m, 1, 1, 1));
        Assert.Equal("2", m.Web.Text("/shop/_getCartCount"));
        string cart = m.Web.Text("/shop/cart");
        Assert.Contains("3 x 18.00", cart);
        // Total 99.00 is 54.00 for product 1 (20 less 10 percent = 18, times 3) plus 45.00 for
        // product 2 (50 less 5). Removing product 2's line leaves 54.00.
        Assert.Contains("total 99.00", cart);
        int cartId = Rows("ShopCartModel", "Mem_ID", m.Id).First(c => c.GetProperty("Product_ID").GetInt32() == 2).GetProperty("Cart_ID").GetInt32();
        Assert.Equal("1", m.Web.PostText("/shop/_removeCartProduct", ("CartId", cartId + "")));
        Assert.Contains("total 54.00", m.Web.Text("/shop/cart"));
    }

    [Fact]
    public void A_member_keeps_a_wishlist()
    {
        using var m = Member.LoggedIn();
        // Adding the same product again replies 2 and does not add a second entry.
        Assert.Equal("1", m.Web.PostText("/shop/_addProductInWishlist", ("productId", "4")));
        Assert.Equal("2", m.Web.PostText("/shop/_addProductInWishlist", ("productId", "4")));
        Assert.Equal("1", m.Web.Text("/shop/getWishListCount"));
        Assert.Contains("Phonix X", m.Web.Text("/shop/wishlist"));
    }

    [Fact]
    public void A_visitor_gets_minus_one()
    {
        using var web = new Browser();
        // Every write endpoint answers -1 to a visitor.
        Assert.Equal("-1", web.PostText("/shop/addProductInCart", ("Product_Id", "1"), ("ColorId", "1"), ("sizeId", "1"), ("Quantity", "1")));
        Assert.Equal("-1", web.PostText("/shop/_addProductInWishlist", ("productId", "1")));
        Assert.Equal("-1", web.PostText("/shop/_add_product_queries_answer", ("QuestionId", "1"), ("Answer", "a")));
        Assert.Equal("-1", web.PostText("/shop/_add_product_question", ("ProductId", "1"), ("Question", "q")));
        Assert.Equal("-1", web.PostText("/shop/_submit_ProductRating", ("ProductId", "1"), ("Rating", "3")));
        Assert.Equal("-1", web.PostText("/shop/_addProductLike", ("ProductId", "1"), ("MemberId", "1")));
        Assert.Equal("-1", web.PostText("/shop/_addBillingAddress", ("Name", "n"), ("Address", "a"), ("Mem_CountryID", "0"), ("Mem_StateID", "0"), ("Mem_CityID", "0")));
    }

    [Fact]
    public void Browsing_lists_categories_filters_and_products_in_sort_order()
    {
        using var web = new Browser();
        string index = web.Text("/shop/Index");
        foreach (var s in new[] { "Electronics", "catId=4&ctype=subcat", "Featured", "Popular", "Phonix X", "Best sellers" })
            Assert.Contains(s, index);
        // Subcategory 4, sorted by price, lists two products cheapest first, along with its
        // filters. Category 1 in descending price order holds four products and no electronics.
        string jeans = web.Text("/shop/category/Jeans?catId=4&ctype=subcat&sortBy=price");
        Assert.Contains("2 products", jeans);
        Assert.Contains("Fabric", jeans);
        Assert.Contains("Denimco", jeans);
        Before(jeans, "Straight Jeans", "Slim Jeans");
        string clothing = web.Text("/shop/_category_wise_products?catId=1&ctype=cat&sortBy=price_desc");
        Assert.Contains("4 products", clothing);
        Before(clothing, "Slim Jeans", "Classic T-Shirt");
        Assert.DoesNotContain("Phonix", clothing);
    }

    [Fact]
    public void Search_reads_underscores_as_spaces_and_sorts()
    {
        using var web = new Browser();
        // The underscore is read as a space, so the search finds both jeans and no T-shirt.
        string page = web.Text("/shop/search?s=denim_jeans&sortBy=price");
        Before(page, "Straight Jeans", "Slim Jeans");
        Assert.DoesNotContain("Classic T-Shirt", page);
    }

    [Fact]
    public void Checkout_makes_an_order_per_service_provider_and_empties_the_cart()
    {
        using var m = Member.LoggedIn();
        Add(m, 1, 1, 1);
        Add(m, 2, 2, 2);
        Add(m, 4, 3, 4);
        string street = Guid.NewGuid().ToString("N"), address = Address(m, street);
        Assert.Contains(street, m.Web.Text("/shop/checkout"));
        string payment = m.Web.Text("/shop/payment?addrId=" + address);
        // On the payment page, 338 is 370 less 32, and the 3.38 reward is one percent of 338.
        foreach (var s in new[] { street, ">370<", ">32.00<", ">338.00<", ">3.38<" })
            Assert.Contains(s, payment);
        // Confirming redirects to thankyou and empties the cart. Confirming again with an empty
        // cart leads to a page saying the order could not be placed.
        Assert.Equal("/shop/thankyou", m.Web.Get("/shop/orderConfirm?paymentMode=COD&addressId=" + address).Headers.Location.OriginalString);
        Assert.Contains("Thank you", m.Web.Text("/shop/thankyou"));
        Assert.Equal("0", m.Web.Text("/shop/_getCartCount"));
        Assert.Contains("could not be placed", m.Web.Text(m.Web.Get("/shop/orderConfirm?paymentMode=COD&addressId=" + address).Headers.Location.OriginalString));
        var orders = Rows("ShopOrderModel", "Mem_ID", m.Id);
        // Products 1 and 2 share provider 1 and product 4 belongs to provider 2, so one cart gives
        // two orders, both on the chosen address.
        Assert.Equal(new[] { 1, 2 }, orders.Select(o => o.GetProperty("ServiceProvider_ID").GetInt32()).OrderBy(i => i));
        Assert.All(orders, o => Assert.Equal(address, o.GetProperty("Address_ID").GetInt32() + ""));
        var lines = Rows("ShopOrderDetailModel", "Order_ID", orders.First(o => o.GetProperty("ServiceProvider_ID").GetInt32() == 1).GetProperty("Order_ID").GetInt32());
        // Each line reads product:price:discount:discount type. Type 1 is the percent discount (20
        // less 10 percent) and type 2 the amount discount (50 less 5).
        Assert.Equal(new[] { "1:20:10:1", "2:50:5:2" }, lines.Select(l => $"{l.GetProperty("Product_ID")}:{l.GetProperty("Price").GetDecimal():0}:{l.GetProperty("Discount").GetDecimal():0}:{l.GetProperty("DiscountType")}").OrderBy(s => s));
    }

    [Fact]
    public void A_member_sees_orders_with_totals_and_asks_to_return_a_product()
    {
        using var m = Member.LoggedIn();
        Add(m, 3, 1, 2, 2);
        string address = Address(m, "Main St");
        m.Web.Get("/shop/orderConfirm?paymentMode=Card&addressId=" + address);
        int order = Rows("ShopOrderModel", "Mem_ID", m.Id).Single().GetProperty("Order_ID").GetInt32();
        string page = m.Web.Text("/shop/orders");
        // Two of product 3 at 25.50 total 51.00, with a one-percent reward of 0.51.
        foreach (var s in new[] { "Order " + order, "Main St", "2 x 25.50", "Total 51.00, reward 0.51" })
            Assert.Contains(s, page);
        Assert.Contains("Polo Shirt", m.Web.Text($"/shop/_product_short_info?orderId={order}&productId=3"));
        // A return request by the order's owner replies with a positive id.
        Assert.True(int.Parse(m.Web.PostText("/shop/_addProductReturnRequest", ("OrderId", order + ""), ("ProductId", "3"), ("Quantity", "1"), ("Reason", "small"))) > 0);
        using var other = Member.LoggedIn();
        // Another member sees neither the order detail nor the product info, and a return request
        // from him replies 0.
        Assert.DoesNotContain("Polo Shirt", other.Web.Text($"/shop/_ordersDetail?OrderId={order}&AddressId={address}&EntryDate=2026-01-01"));
        Assert.DoesNotContain("Polo Shirt", other.Web.Text($"/shop/_product_short_info?orderId={order}&productId=3"));
        Assert.Equal("0", other.Web.PostText("/shop/_addProductReturnRequest", ("OrderId", order + ""), ("ProductId", "3"), ("Quantity", "1"), ("Reason", "small")));
    }
}
