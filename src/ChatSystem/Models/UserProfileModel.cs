/*
 * Defines the member profile row, the friendship row between two members, and contact-form
 * messages, with DataAnnotations checks on the required fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class UserProfileModel
    {
        [Key]
        public int Mem_ID { get; set; }
        [Required]
        public string Mem_Name { get; set; }
        public string Mem_LName { get; set; }
        [Required, EmailAddress]
        public string Email { get; set; }
        [Required]
        public string Password { get; set; }
        public string Mem_Gender { get; set; }
        public DateTime? Mem_DOB { get; set; }
        /// <summary>
        /// Tel and fax start as empty strings, so a new profile saves "" there rather than null
        /// unless they are set.
        /// </summary>
        public string Mem_Tel { get; set; } = "";
        public string Mem_Fax { get; set; } = "";
        public string Mem_photo { get; set; }
        public int Mem_Login_Status { get; set; }
        /// <summary>
        /// New profiles start active; Email_confirm is a nullable bool and so can also be unknown.
        /// </summary>
        public bool Mem_Active { get; set; } = true;
        public bool? Email_confirm { get; set; }
        public DateTime? LastLogin { get; set; }
        public string ConnectionID { get; set; }
    }

    public class FriendRequestModel
    {
        /// <summary>Status: 4 pending, 1 friends (2 rejected, 3 unfriended: the row is deleted).</summary>
        [Key]
        public int FriendList_Id { get; set; }
        /// <summary>
        /// A friendship is one row with either member in either column, which is why getFriendsList
        /// checks both.
        /// </summary>
        public int Mem_id1 { get; set; }
        public int Mem_id2 { get; set; }
        public DateTime RequestedDate { get; set; }
        public int Status { get; set; }
    }

    public class ContactUsModel
    {
        [Key]
        public int ContactUs_ID { get; set; }
        [Required]
        public string Person_Name { get; set; }
        [Required, EmailAddress]
        public string Email { get; set; }
        public string Phone { get; set; }
        [Required]
        public string Message { get; set; }
    }
}
