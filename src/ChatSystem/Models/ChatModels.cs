/*
 * Defines the stored chat rows: a master row per chatting user, private messages between two
 * users, and messages with no recipient field. Rows refer to users by email string, not by Mem_ID.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class ChatPrivateMessageMaster
    {
        [Key]
        public int ID { get; set; }
        public string EmailID { get; set; }
        public string UserName { get; set; }
        public string Photo { get; set; }
    }

    public class ChatPrivateMessageDetail
    {
        [Key]
        public int ID { get; set; }
        public string MasterEmailID { get; set; }
        public string ChatToEmailID { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// A new message starts as false, the default of bool.
        /// </summary>
        public bool Read_YN { get; set; }
    }

    public class ChatMessageDetail
    {
        [Key]
        public int ID { get; set; }
        public string EmailID { get; set; }
        public string UserName { get; set; }
        public string Message { get; set; }
    }
}
