/*
 * Defines the request area. A member posts an offer, and each member's request for it is kept as a
 * history row with its own number, share setting, status and rating. Likes, ratings, comments,
 * notifications, photos and movies hang on a history row. Visits attach to the offer itself, while
 * documents and their shares attach to members.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models
{
    /// <summary>A service (category 2) or travel (3) offered by a providing member (Mem_ID); status 1 is open.</summary>
    public class RequestDetailModel
    {
        [Key]
        public int Request_Details_ID { get; set; }
        public int Service_Category_Id { get; set; }
        public int Request_Status { get; set; }
        public int Mem_ID { get; set; }
        public string Request_Title { get; set; }
        public string Request_Desc { get; set; }
        public int Mem_CountryID { get; set; }
        public int Mem_StateID { get; set; }
        public int Mem_CityID { get; set; }
        public string Request_Location { get; set; }
        /// <summary>
        /// Both dates are non-nullable by type; an unset one is DateTime.MinValue.
        /// </summary>
        public DateTime Request_From_Date { get; set; }
        public DateTime Request_To_Date { get; set; }
        public int Request_Adults { get; set; }
        public int Request_Children { get; set; }
    }

    /// <summary>A member's request for an offer. Status 1 open, 3 completed, 4 closed, 5 cancelled; share 1 public, 2 friends, 3 only me.</summary>
    public class RequestDetailHistoryModel
    {
        [Key]
        public int Request_History_ID { get; set; }
        public int Request_Details_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Request_Number { get; set; }
        public DateTime Request_History_Date { get; set; }
        public int Request_Share_ID { get; set; }
        public int Request_Status { get; set; }
        /// <summary>
        /// A double, unlike the int Request_Rating of RequestDetailRatingModel, so it can hold a
        /// fractional value such as 3.5.
        /// </summary>
        public double Rating { get; set; }
        /// <summary>
        /// The only nullable date of the history row; it stays null until something sets it.
        /// </summary>
        public DateTime? Request__Hist_Log_Date { get; set; }
    }

    /// <summary>Status 1 liked, 2 unliked.</summary>
    public class RequestDetailLikeModel
    {
        [Key]
        public int Request_Like_ID { get; set; }
        public int Request_History_ID { get; set; }
        public int Request_LikeBy { get; set; }
        /// <summary>
        /// Like, rating and comment dates are stored as strings, so their format and ordering
        /// follow whatever text is written, not date order.
        /// </summary>
        public string Request_Like_Date { get; set; }
        public int Request_Like_Status { get; set; }
    }

    public class RequestDetailRatingModel
    {
        [Key]
        public int Request_Rating_ID { get; set; }
        public int Request_History_ID { get; set; }
        public int Request_Rating_By { get; set; }
        public string Request_Rating_Date { get; set; }
        /// <summary>
        /// An int with no range attribute, so nothing here limits the scale of a rating.
        /// </summary>
        public int Request_Rating { get; set; }
    }

    /// <summary>What happened to a member's request; status 1 unread, 2 read.</summary>
    public class NotificationsModel
    {
        /// <summary>
        /// The key is named after a history log, and each notification points at its history row
        /// through Request_History_ID.
        /// </summary>
        [Key]
        public int Request_History_Log_ID { get; set; }
        public int Request_History_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Request_History_Log_Desc { get; set; }
        public DateTime Request_History_Log_Date { get; set; }
        public int Request_History_Log_Status { get; set; }
    }

    /// <summary>Request_CommentedBy 0 is a visitor.</summary>
    public class RequestDetailCommentModel
    {
        [Key]
        public int Request_Comment_ID { get; set; }
        public int Request_History_ID { get; set; }
        public string Request_Comment_Desc { get; set; }
        public int Request_CommentedBy { get; set; }
        public string Request_Comment_Date { get; set; }
    }

    /// <summary>A visit of an offer's page; Mem_ID 0 is a visitor.</summary>
    public class RequestVisitorModel
    {
        [Key]
        public int Visitor_ID { get; set; }
        /// <summary>
        /// Unlike the other child rows, a visit points at the offer through Request_Details_ID, not
        /// at a member's request history.
        /// </summary>
        public int Request_Details_ID { get; set; }
        public int Mem_ID { get; set; }
        public string Visitor_Location { get; set; }
        /// <summary>
        /// Location and IP are free text; no format is checked here.
        /// </summary>
        public string Visitor_IP { get; set; }
        public DateTime Visit_Date { get; set; }
    }

    public class RequestPhotoModel
    {
        [Key]
        public int Req_Photo_ID { get; set; }
        /// <summary>
        /// Photos and movies attach to a history row, not to the offer.
        /// </summary>
        public int Request_History_ID { get; set; }
        public string Photo_Name { get; set; }
        public DateTime Photo_Date { get; set; }
    }

    public class RequestMovieModel
    {
        [Key]
        public int Req_Movie_ID { get; set; }
        public int Request_History_ID { get; set; }
        public string Movie_Name { get; set; }
        public string Movie_Title { get; set; }
        public DateTime Movie_Date { get; set; }
    }

    /// <summary>A document of a member (Mem_ID) uploaded by him or a friend; Doc_Status 0 new, 1 read.</summary>
    public class RequestDocumentModel
    {
        [Key]
        public int Req_Doc_ID { get; set; }
        public string Doc_Name { get; set; }
        public string Doc_Title { get; set; }
        public string Doc_Type { get; set; }
        /// <summary>
        /// Uploaded_By equals Mem_ID when the member uploads his own document and differs when a
        /// friend does.
        /// </summary>
        public int Uploaded_By { get; set; }
        public int Mem_ID { get; set; }
        public int Doc_Status { get; set; }
        public DateTime Doc_Date { get; set; }
    }

    public class DocumentShareModel
    {
        [Key]
        public int Doc_Share_ID { get; set; }
        /// <summary>
        /// Each share row gives one document to one member; sharing with three members takes three
        /// rows.
        /// </summary>
        public int Req_Doc_ID { get; set; }
        public int Shared_By { get; set; }
        public int Shared_With { get; set; }
    }
}
