/*
 * Defines the community area's rows: lookup tables for industries and business types, communities
 * that a member files under one of each, and groups inside a community with their members and
 * favourites. It also defines the topics posted in a group with their media, comments, likes and
 * shares. Every link is a plain int id with no navigation property or foreign-key attribute, so
 * joins must be written in queries, and nothing in these classes checks that a referenced row
 * exists.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class IndustryModel
    {
        [Key]
        public int Industry_ID { get; set; }
        public string IndustryName { get; set; }
    }

    public class BusinessTypeModel
    {
        [Key]
        public int BusType_ID { get; set; }
        public string BusTypeName { get; set; }
    }

    /// <summary>Status 1 active, 0 inactive.</summary>
    public class BusinessCommunityModel
    {
        [Key]
        public int Community_ID { get; set; }
        public int Mem_ID { get; set; }
        public int Industry_ID { get; set; }
        public int BusType_ID { get; set; }
        public string CommunityName { get; set; }
        public int Status { get; set; }
    }

    /// <summary>Status 1 active, 0 inactive; GroupImage "/name" under Content/Group-Media/GroupProfile/{Group_ID}.</summary>
    public class GroupModel
    {
        [Key]
        public int Group_ID { get; set; }
        public int Community_ID { get; set; }
        public int Mem_ID { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// Example: Group_ID 5 with GroupImage "/logo.png" gives
        /// Content/Group-Media/GroupProfile/5/logo.png, so the stored value carries its own leading
        /// slash.
        /// </summary>
        public string GroupImage { get; set; }
        public int Status { get; set; }
    }

    /// <summary>Status 4 invited, 1 member.</summary>
    public class GroupMemberModel
    {
        [Key]
        public int GroupMem_ID { get; set; }
        public int Group_ID { get; set; }
        public int Mem_ID { get; set; }
        /// <summary>
        /// Invitations and accepted memberships share this table, so counting a group's members
        /// means keeping only Status 1 and leaving out the rows with 4.
        /// </summary>
        public int Status { get; set; }
    }

    public class FavouriteGroupModel
    {
        [Key]
        public int FavGroup_ID { get; set; }
        public int Group_ID { get; set; }
        public int Mem_ID { get; set; }
    }

    /// <summary>A group topic, or an experience of a service offer (ServiceCat_ID above 0, Service_ID a RequestDetail).</summary>
    public class GroupTopicModel
    {
        [Key]
        public int Topic_ID { get; set; }
        public int Group_ID { get; set; }
        public int Mem_ID { get; set; }
        public string TopicName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Not nullable, so a topic saved without a date holds DateTime.MinValue.
        /// </summary>
        public DateTime TopicDate { get; set; }
        /// <summary>
        /// A plain group topic keeps both service ids at 0, the int default.
        /// </summary>
        public int ServiceCat_ID { get; set; }
        public int Service_ID { get; set; }
    }

    /// <summary>MediaType img, vid or Doc; MediaName "year/file" under Content/Group-Media/{images|videos|documents}/{Mem_ID}.</summary>
    public class GroupTopicMediaModel
    {
        [Key]
        public int TopicMedia_ID { get; set; }
        public int Topic_ID { get; set; }
        public int Mem_ID { get; set; }
        /// <summary>
        /// Example: a vid row of member 12 has its file under Content/Group-Media/videos/12/
        /// followed by MediaName.
        /// </summary>
        public string MediaName { get; set; }
        public string MediaType { get; set; }
    }

    /// <summary>TopicType 0 group topic, 1 experience (likewise for likes and shares).</summary>
    public class GroupTopicCommentModel
    {
        [Key]
        public int GrComment_ID { get; set; }
        public int Topic_ID { get; set; }
        /// <summary>
        /// Topic_ID together with TopicType tells which kind of topic the row belongs to.
        /// </summary>
        public int TopicType { get; set; }
        public int Mem_ID { get; set; }
        public string Comment { get; set; }
    }

    public class GroupTopicLikeModel
    {
        [Key]
        public int GrLike_ID { get; set; }
        public int Topic_ID { get; set; }
        public int TopicType { get; set; }
        public int Mem_ID { get; set; }
    }

    /// <summary>ShareStatus 1 shared, 2 not shared.</summary>
    public class GroupTopicShareModel
    {
        [Key]
        public int GrShare_ID { get; set; }
        public int Topic_ID { get; set; }
        public int TopicType { get; set; }
        public int Mem_ID { get; set; }
        public int ShareStatus { get; set; }
    }
}
