/*
 * Plain data rows that the talent-post repository fills for posts and their comments, with the
 * author's display name joined in.
 */
using System;

namespace ViewModels
{
    public class TalentPostViewModel
    {
        public int TalentPost_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Mem_Name { get; set; }
        public string Mem_Photo { get; set; }
        public string Description { get; set; }
        public DateTime PostDate { get; set; }
        public int TotalLike { get; set; }
        public int TotalComment { get; set; }
        /// <summary>
        /// The number of posts matching the list query before paging, the same on every row; 1 for
        /// a single post's detail.
        /// </summary>
        public int Count { get; set; }
    }

    public class TalentPostCommentViewModel
    {
        public int TalentComment_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Mem_Name { get; set; }
        public string Comment { get; set; }
    }
}
