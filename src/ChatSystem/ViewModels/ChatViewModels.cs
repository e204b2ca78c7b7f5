/*
 * A plain data row for one friend in a chat list, holding the friend's profile, connection and
 * unread-message count, with no logic of its own.
 */
namespace ViewModels
{
    public class ChatFriendListViewModel
    {
        public int RequestID { get; set; }
        public int Mem_ID { get; set; }
        public string Mem_Name { get; set; }
        public string Mem_Pic { get; set; }
        public string Mem_Email { get; set; }
        public string ConnectionID { get; set; }
        public int LoginStatus { get; set; }
        public int CountUnreadMsg { get; set; }
    }
}
