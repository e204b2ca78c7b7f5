/*
 * Turns a checkout into stored orders and reads them back. _generateOrderId writes an order header
 * and answers its id, _addProductInOrderDetail stores one line against that id, and _makeEmptyCart
 * clears the member's cart. Each call opens its own context and saves on its own, so these writes
 * do not share a transaction. The order detail and return requests first check that the order
 * belongs to the member.
 */
using DBConnection;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.ServiceProviders;

namespace ActPal.Repository.Service_Provider
{
    /// <summary>Orders (one per service provider), their lines and return requests.</summary>
    public class OrderManagement_Repository
    {
        public int _generateOrderId(OrderViewModal data)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var order = db.ShopOrder.Add(new ShopOrderModel
                {
                    Mem_ID = data.MemId,
                    ServiceProvider_ID = data.ServiceProviderId,
                    Address_ID = data.AddressId,
                    PaymentMethod = data.PaymentMethod,
                    EntryDate = DateTime.Now
                });
                db.SaveChanges();
                // Read after SaveChanges, when Entity Framework writes a store-generated key back.
                // Order lines refer to the order by this value as their OrderId.
                return order.Order_ID;
            }
        }

        public void _addProductInOrderDetail(OrderDetailViewModal data)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Price, discount and discount type are copied onto the line, so later changes to
                // the product's stock prices do not alter what the order shows.
                db.ShopOrderDetail.Add(new ShopOrderDetailModel
                {
                    Order_ID = data.OrderId,
                    Product_ID = data.ProductId,
                    Color_ID = data.ColorId,
                    Size_ID = data.sizeId,
                    Quantity = data.Quantity,
                    Price = data.Price,
                    Discount = data.Discount,
                    DiscountType = data.DiscountType,
                    RewardPoint = data.RewardPoint
                });
                db.SaveChanges();
            }
        }

        public void _makeEmptyCart(int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Every cart row of the member is removed, not only those of one service provider,
                // with a single SaveChanges.
                db.ShopCart.Where(c => c.Mem_ID == memId).ToList().ForEach(c => db.ShopCart.Remove(c));
                db.SaveChanges();
            }
        }

        public List<OrderViewModal> _getOrderListOfMember(int MemId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Newest first by id. Each provider name costs one more query and is null when the
                // provider has no profile.
                return db.ShopOrder.Where(o => o.Mem_ID == MemId).OrderByDescending(o => o.Order_ID).ToList()
                    .Select(o => new OrderViewModal
                    {
                        OrderId = o.Order_ID,
                        ServiceProviderName = Product_Repository.memberName(db, o.ServiceProvider_ID),
                        AddressId = o.Address_ID,
                        PaymentMethod = o.PaymentMethod,
                        EntryDate = o.EntryDate
                    }).ToList();
            }
        }

        /// <summary>The lines of the member's order; none when the order is not his.</summary>
        public List<OrderDetailViewModal> _getOrderDetailByOrderId(int OrderId, int MemId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Checking the header first means another member's order id answers an empty list,
                // just like an unknown id.
                if (!db.ShopOrder.Any(o => o.Order_ID == OrderId && o.Mem_ID == MemId))
                {
                    return new List<OrderDetailViewModal>();
                }
                // Find looks among the context's tracked entities before querying, so colours and
                // sizes repeated across lines are fetched once. A deleted product, colour or size
                // gives a null name. FinalPrice is worked out from the stored line values, not the
                // current price.
                return db.ShopOrderDetail.Where(d => d.Order_ID == OrderId).ToList().Select(d => new OrderDetailViewModal
                {
                    OrderId = d.Order_ID,
                    ProductId = d.Product_ID,
                    ProductName = db.ShopProduct.Find(d.Product_ID)?.Name,
                    ColorName = db.ShopColor.Find(d.Color_ID)?.Name,
                    SizeName = db.ShopSize.Find(d.Size_ID)?.Name,
                    Quantity = d.Quantity,
                    Price = d.Price,
                    Discount = d.Discount,
                    DiscountType = d.DiscountType,
                    FinalPrice = Product_Repository.finalPrice(d.Price, d.Discount, d.DiscountType)
                }).ToList();
            }
        }

        /// <summary>Files a return request on the member's order; answers its id, 0 when the order is not his.</summary>
        public int _addProductReturnRequest(ReturnProductViewModel data, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Only the order's owner may file a return; 0 stands for a refusal.
                if (!db.ShopOrder.Any(o => o.Order_ID == data.OrderId && o.Mem_ID == memId))
                {
                    return 0;
                }
                var request = db.ShopReturn.Add(new ShopReturnModel
                {
                    Order_ID = data.OrderId,
                    Product_ID = data.ProductId,
                    Quantity = data.Quantity,
                    Reason = data.Reason,
                    EntryDate = DateTime.Now
                });
                db.SaveChanges();
                return request.Return_ID;
            }
        }
    }
}
