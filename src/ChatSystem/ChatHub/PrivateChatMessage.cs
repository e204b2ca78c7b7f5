/*
 * Holds one chat message's text plus the sender's userName, email and userpic strings.
 */
namespace ChatSystem.ChatHub
{
    public class PrivateChatMessage
    {
        public string userName { get; set; }
        public string message { get; set; }
        public string email { get; set; }
        public string userpic{ get; set; }
    }
}
