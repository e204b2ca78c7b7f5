/*
 * Plain data carriers for business communities, their groups, group members, discussion topics and
 * topic comments, with no logic of their own; each Count holds whatever number the code that
 * builds the object stores there.
 */
using System;

namespace ViewModels
{
    public class BusinessCommunityViewModel
    {
        public int Community_ID { get; set; }
        public int Industry_ID { get; set; }
        public string IndustryName { get; set; }
        public int BusType_ID { get; set; }
        public string BusTypeName { get; set; }
        public string CommunityName { get; set; }
        public int Status { get; set; }
        public int Count { get; set; }
    }

    /// <summary>A group as one member sees it: MemStatus and GroupMem_ID are that member's.</summary>
    public class GroupViewModel
    {
        public int Group_ID { get; set; }
        public int Community_ID { get; set; }
        public string CommunityName { get; set; }
        public int Mem_ID { get; set; }
        public string GroupName { get; set; }
        public string GroupImage { get; set; }
        public int Status { get; set; }
        public int GroupMem_ID { get; set; }
        public int MemStatus { get; set; }
        public bool Favourite { get; set; }
        public int Count { get; set; }
    }

    public class GroupMemberViewModel
    {
        public int Mem_ID { get; set; }
        public string Mem_Name { get; set; }
        public string Mem_Photo { get; set; }
        public int Status { get; set; }
    }

    public class GroupTopicDiscussionViewModel
    {
        public int Topic_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Mem_Name { get; set; }
        public string Mem_Photo { get; set; }
        public string TopicName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Not nullable, so a topic built without a date shows DateTime.MinValue rather than no
        /// value.
        /// </summary>
        public DateTime TopicDate { get; set; }
        public int Count { get; set; }
    }

    public class GroupTopicCommentViewModel
    {
        public int GrComment_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Mem_Name { get; set; }
        public string Comment { get; set; }
        public int Count { get; set; }
    }
}
