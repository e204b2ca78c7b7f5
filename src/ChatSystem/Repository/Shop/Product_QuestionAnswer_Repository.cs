using ActPal.Repository.Service_Provider;
using DBConnection;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModels.Commans;

namespace ActPal.Repository.Comman
{
    /// <summary>Members' questions on a product and their answers.</summary>
    public class Product_QuestionAnswer_Repository
    {
        public List<ProductDiscussionViewModel> _getProductQuestionById(int productId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.ShopQuestion.Where(q => q.Product_ID == productId).OrderByDescending(q => q.EntryDate).ToList()
                    .Select(q => new ProductDiscussionViewModel
                    {
                        QuestionId = q.Question_ID,
                        ProductId = q.Product_ID,
                        MemId = q.Mem_ID,
                        MemberName = Product_Repository.memberName(db, q.Mem_ID),
                        Question = q.Question
                    }).ToList();
            }
        }

        /// <summary>Answers the new question's id, "-1" for a visitor, "0" for an empty question or no product.</summary>
        public string _AddProductQuestion(ProductDiscussionViewModel data)
        {
            if (data.MemId <= 0)
            {
                return "-1";
            }
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                if (string.IsNullOrWhiteSpace(data.Question) || db.ShopProduct.Find(data.ProductId) == null)
                {
                    return "0";
                }
                var question = db.ShopQuestion.Add(new ShopQuestionModel { Product_ID = data.ProductId, Mem_ID = data.MemId, Question = data.Question, EntryDate = DateTime.Now });
                db.SaveChanges();
                return question.Question_ID.ToString();
            }
        }

        public List<ProductQueriesAnswerViewModel> getQueriesAllAnswer(int QuestionId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                return db.ShopAnswer.Where(a => a.Question_ID == QuestionId).OrderBy(a => a.EntryDate).ToList()
                    .Select(a => new ProductQueriesAnswerViewModel
                    {
                        QuestionId = a.Question_ID,
                        MemId = a.Mem_ID,
                        MemberName = Product_Repository.memberName(db, a.Mem_ID),
                        Answer = a.Answer
                    }).ToList();
            }
        }

        /// <summary>Answers the new answer's id, "0" for an empty answer or no such question.</summary>
        public string addProductQueriesAnswer(ProductQueriesAnswerViewModel data)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                if (string.IsNullOrWhiteSpace(data.Answer) || db.ShopQuestion.Find(data.QuestionId) == null)
                {
                    return "0";
                }
                var answer = db.ShopAnswer.Add(new ShopAnswerModel { Question_ID = data.QuestionId, Mem_ID = data.MemId, Answer = data.Answer, EntryDate = DateTime.Now });
                db.SaveChanges();
                return answer.Answer_ID.ToString();
            }
        }

        /// <summary>Questions and answers on the product.</summary>
        public int _getTotalCommentOnProduct(int ProductId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var ids = db.ShopQuestion.Where(q => q.Product_ID == ProductId).Select(q => q.Question_ID).ToList();
                return ids.Count + db.ShopAnswer.Count(a => ids.Contains(a.Question_ID));
            }
        }
    }
}
