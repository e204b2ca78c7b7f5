/*
 * Lists and adds product questions and their answers, and counts both for one product, with each
 * method on its own context. The list methods load rows with ToList first, so
 * Product_Repository.memberName then runs in memory, once per row, with the still-open context.
 * Answers link to questions through Question_ID.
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
    /// <summary>Members' questions on a product and their answers.</summary>
    public class Product_QuestionAnswer_Repository
    {
        public List<ProductDiscussionViewModel> _getProductQuestionById(int productId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Newest first; only QuestionId, MemberName and Question are filled.
                return db.ShopQuestion.Where(q => q.Product_ID == productId).OrderByDescending(q => q.EntryDate).ToList()
                    .Select(q => new ProductDiscussionViewModel
                    {
                        QuestionId = q.Question_ID,
                        MemberName = Product_Repository.memberName(db, q.Mem_ID),
                        Question = q.Question
                    }).ToList();
            }
        }

        /// <summary>Answers the new question's id, "-1" for a visitor.</summary>
        public string _AddProductQuestion(ProductDiscussionViewModel data)
        {
            // A visitor (MemId zero or below) gets "-1" without the database being opened.
            if (data.MemId <= 0)
            {
                return "-1";
            }
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                var question = db.ShopQuestion.Add(new ShopQuestionModel { Product_ID = data.ProductId, Mem_ID = data.MemId, Question = data.Question, EntryDate = DateTime.Now });
                // Saving first gives Question_ID its generated value before it is returned as
                // text.
                db.SaveChanges();
                return question.Question_ID.ToString();
            }
        }

        public List<ProductQueriesAnswerViewModel> getQueriesAllAnswer(int QuestionId)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
                // Oldest first; QuestionId and MemId stay 0 in the returned items.
                return db.ShopAnswer.Where(a => a.Question_ID == QuestionId).OrderBy(a => a.EntryDate).ToList()
                    .Select(a => new ProductQueriesAnswerViewModel
                    {
                        MemberName = Product_Repository.memberName(db, a.Mem_ID),
                        Answer = a.Answer
                    }).ToList();
            }
        }

        public string addProductQueriesAnswer(ProductQueriesAnswerViewModel data)
        {
            using (ChatSystemEntites db = new ChatSystemEntites())
            {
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
                // The question ids are loaded first so the answer count can filter by them; for
                // example, 2 questions with 3 answers between them give 5, and a product with no
                // questions gives 0.
                var ids = db.ShopQuestion.Where(q => q.Product_ID == ProductId).Select(q => q.Question_ID).ToList();
                return ids.Count + db.ShopAnswer.Count(a => ids.Contains(a.Question_ID));
            }
        }
    }
}
