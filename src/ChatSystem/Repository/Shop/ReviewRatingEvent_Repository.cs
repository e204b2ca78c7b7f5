/*
 * Stores and reads product reviews and likes, each call in its own context. A review is kept once
 * per member and product and is overwritten on resubmit, while a like is toggled. Writing calls
 * refuse a visitor (member id 0 or lower) with "-1" before opening the database.
 */
using ActPal.Repository.Service_Provider;
using DBConnection;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Commans;

namespace ActPal.Repository.Comman
{
    /// <summary>Reviews with ratings (one per member and product) and likes of products.</summary>
    public class ReviewRatingEvent_Repository
    {
        public List<ReviewRatingViewModel> _get_ReviewRatingByProductId(int productId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Newest first. The reviewer's name is looked up per review and is null without a
                // profile.
                return db.ShopReview.Where(r => r.Product_ID == productId).OrderByDescending(r => r.EntryDate).ToList()
                    .Select(r => new ReviewRatingViewModel
                    {
                        MemberName = Product_Repository.memberName(db, r.Mem_ID),
                        Rating = r.Rating,
                        Review = r.Review,
                        EntryDate = r.EntryDate
                    }).ToList();
            }
        }

        /// <summary>Adds or changes the member's review: "1", "-1" for a visitor.</summary>
        public string _submit_Product_ReviewRating(ReviewRatingViewModel data)
        {
            if (data.MemberId <= 0)
            {
                return "-1";
            }
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Resubmitting overwrites the member's one review and renews its date, so an
                // edited review moves back to the top of the list.
                var review = db.ShopReview.FirstOrDefault(r => r.Product_ID == data.ProductId && r.Mem_ID == data.MemberId);
                if (review == null)
                {
                    // Add returns the tracked entity, so the fields set below land on the new row.
                    review = db.ShopReview.Add(new ShopReviewModel { Product_ID = data.ProductId, Mem_ID = data.MemberId });
                }
                review.Rating = data.Rating;
                review.Review = data.Review;
                review.EntryDate = DateTime.Now;
                db.SaveChanges();
                return "1";
            }
        }

        public double _get_average_rating(int ProductId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // The cast to double? makes the average of an unreviewed product null, which is
                // answered as 0. Ratings 5, 4 and 4 average 4.333 and round to 4.3.
                return Math.Round(db.ShopReview.Where(r => r.Product_ID == ProductId).Average(r => (double?)r.Rating) ?? 0, 1);
            }
        }

        /// <summary>Likes the product, or takes the like back; answers the number of likes, "-1" for a visitor.</summary>
        public string _addProductLike(ReviewRatingViewModel data)
        {
            if (data.MemberId <= 0)
            {
                return "-1";
            }
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // An existing like is removed and a missing one added, so the same call twice
                // restores the count.
                var like = db.ShopLike.FirstOrDefault(l => l.Product_ID == data.ProductId && l.Mem_ID == data.MemberId);
                if (like == null)
                {
                    db.ShopLike.Add(new ShopLikeModel { Product_ID = data.ProductId, Mem_ID = data.MemberId });
                }
                else
                {
                    db.ShopLike.Remove(like);
                }
                db.SaveChanges();
                return db.ShopLike.Count(l => l.Product_ID == data.ProductId).ToString();
            }
        }

        /// <summary>"likes,1" when the member likes the product, else "likes,0".</summary>
        public string getTotalLikeByProdId(int productId, int memId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var likes = db.ShopLike.Where(l => l.Product_ID == productId).ToList();
                // Three likes, one of them the member's, answer "3,1".
                return likes.Count + "," + (likes.Any(l => l.Mem_ID == memId) ? 1 : 0);
            }
        }
    }
}
