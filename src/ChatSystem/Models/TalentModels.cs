/*
 * Defines talent posts by members, with attached media, comments, likes and shares. Each child row
 * points at its post through TalentPost_ID and at the acting member through Mem_ID.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class TalentPostModel
    {
        [Key]
        public int TalentPost_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Description { get; set; }
        public DateTime PostDate { get; set; }
    }

    public class TalentPostMediaModel
    {
        [Key]
        public int TalentMedia_ID { get; set; }
        public int TalentPost_ID { get; set; }
        public int Mem_ID { get; set; }
        /// <summary>
        /// Unlike group topic media, no media type is stored, so the kind of file can only be told
        /// from MediaName.
        /// </summary>
        public string MediaName { get; set; }
    }

    public class TalentPostCommentModel
    {
        [Key]
        public int TalentComment_ID { get; set; }
        public int TalentPost_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Comment { get; set; }
        public DateTime CommentDate { get; set; }
    }

    public class TalentPostLikeModel
    {
        [Key]
        public int TalentLike_ID { get; set; }
        public int TalentPost_ID { get; set; }
        /// <summary>
        /// A like is only the pair of post and member; no date or status is kept.
        /// </summary>
        public int Mem_ID { get; set; }
    }

    /// <summary>ShareStatus 1: the member shares the post with visitors; 2: not shared.</summary>
    public class TalentPostShareModel
    {
        [Key]
        public int TalentShare_ID { get; set; }
        public int TalentPost_ID { get; set; }
        public int Mem_ID { get; set; }
        public int ShareStatus { get; set; }
    }
}
