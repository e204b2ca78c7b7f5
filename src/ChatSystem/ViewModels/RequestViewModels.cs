/*
 * Data carriers for request offers and member requests, and for their notifications, comments and
 * attached files. RequestDetailViewModel holds both the offer fields and the history fields of a
 * member's request, so which fields are filled depends on the query that built it.
 */
using System;

namespace ViewModels
{
    /// <summary>An offer, or a member's request joined with its offer; count is the total of the list.</summary>
    public class RequestDetailViewModel
    {
        public int Request_Details_ID { get; set; }
        public int Service_Category_Id { get; set; }
        public string Request_Title { get; set; }
        public string Request_Desc { get; set; }
        public string Request_Location { get; set; }
        /// <summary>
        /// Dates are not nullable, so an offer without them reads DateTime.MinValue.
        /// </summary>
        public DateTime Request_From_Date { get; set; }
        public DateTime Request_To_Date { get; set; }
        public int Request_Adults { get; set; }
        public int Request_Children { get; set; }
        public int Request_History_ID { get; set; }
        public string Request_Number { get; set; }
        public DateTime Request_History_Date { get; set; }
        /// <summary>
        /// Add_Modify_Repository writes 1 when a request is submitted and 5 when it is cancelled.
        /// </summary>
        public int Request_Status { get; set; }
        public int Request_Shared_ID { get; set; }
        public double Rating { get; set; }
        public int Mem_ID { get; set; }
        public string Mem_Name { get; set; }
        public int likeCount { get; set; }
        public int count { get; set; }
    }

    public class RequestNotificationViewModel
    {
        /// <summary>
        /// The Request_History_Log_* fields match the NotificationsModel rows that
        /// Add_Modify_Repository creates, which start with status 1.
        /// </summary>
        public int Request_History_Log_ID { get; set; }
        public int Request_History_ID { get; set; }
        public string Request_History_Log_Desc { get; set; }
        public DateTime Request_History_Log_Date { get; set; }
        public int Request_History_Log_Status { get; set; }
        public int count { get; set; }
    }

    public class RequestCommentViewModel
    {
        public int Request_Comment_ID { get; set; }
        public string Request_Comment_Desc { get; set; }
        public int Request_History_ID { get; set; }
        public string Mem_Name { get; set; }
        public string Mem_photo { get; set; }
        /// <summary>
        /// A string, unlike the other dates, so the code that builds it decides its format.
        /// </summary>
        public string Request_Comment_Date { get; set; }
    }

    /// <summary>A request photo or movie, or a member's document.</summary>
    public class RequestFileDataViewModel
    {
        public int File_ID { get; set; }
        public string File_Path { get; set; }
        public string File_Title { get; set; }
        public string File_Type { get; set; }
        public int Mem_ID { get; set; }
        public int Uploaded_By { get; set; }
        public int Read_Status { get; set; }
        public DateTime date { get; set; }
    }
}
