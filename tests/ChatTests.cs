using System.Text.Json;
using Xunit;

namespace ChatSystem.Tests;

[Collection("site")]
public class ChatTests
{
    /// <summary>
    /// Request ids are found by sender alone, which holds because a is a fresh member with no other
    /// outgoing request.
    /// </summary>
    static (Member, Member) Friends()
    {
        var a = Member.LoggedIn();
        var b = Member.LoggedIn();
        Assert.Equal("true", a.Web.Text("/User/SendRequest?tomem=" + b.Id));
        int id = Site.Row("FriendRequestModel", r => r.GetProperty("Mem_id1").GetInt32() == a.Id).GetProperty("FriendList_Id").GetInt32();
        Assert.Equal("true", b.Web.Text("/User/AcceptRequest?tomem=" + id));
        return (a, b);
    }

    static HubClient Connect(Member m)
    {
        var hub = new HubClient(m.Web);
        // Connect is invoked only after the hub has said "initialized".
        hub.Received("initialized");
        hub.Invoke("Connect", m.Name + " Tester", m.Email, m.Id);
        return hub;
    }

    /// <summary>
    /// Reads the message store file directly, so the rows are checked in stored order.
    /// </summary>
    static JsonElement[] Messages(string from) =>
        JsonDocument.Parse(File.ReadAllText(Path.Combine(Site.Root, "App_Data/db/ChatPrivateMessageDetail.json"))).RootElement
            .EnumerateArray().Where(r => r.GetProperty("MasterEmailID").GetString() == from).ToArray();

    [Fact]
    public void Connect_lists_the_friends_and_tells_the_others()
    {
        var (a, b) = Friends();
        var page = b.Web.Text("/User/_Chat");
        Assert.Contains("data-email=\"" + b.Email + "\"", page);
        Assert.Contains("/Scripts/chathub.js", page);
        var ha = Connect(a);
        var friend = ha.Received("onConnected")[2].EnumerateArray().Single();
        Assert.Equal(b.Id, friend.GetProperty("Mem_ID").GetInt32());
        Assert.Equal(b.Name + " Tester", friend.GetProperty("Mem_Name").GetString());
        Assert.Equal("/Content/images/default-profile.png", friend.GetProperty("Mem_Pic").GetString());
        // The friend has no connection yet, so its ConnectionID is an empty string.
        Assert.Equal("", friend.GetProperty("ConnectionID").GetString());
        var hb = Connect(b);
        Assert.Equal(b.Id, ha.Received("onNewUserConnected")[0].GetInt32());
        friend = hb.Received("onConnected")[2].EnumerateArray().Single();
        // Once b is connected, a's entry in b's friend list carries a's live connection id.
        Assert.Equal(ha.Id, friend.GetProperty("ConnectionID").GetString());
        using var c = Member.LoggedIn();
        var hc = new HubClient(c.Web);
        // c connects with a's name, mail and id but gets an empty friend list.
        hc.Invoke("Connect", a.Name, a.Email, a.Id);
        Assert.Empty(hc.Received("onConnected")[2].EnumerateArray());
        ha.Disconnect(); hb.Disconnect(); hc.Disconnect();
    }

    [Fact]
    public void A_private_message_is_stored_delivered_and_counted_unread_while_offline()
    {
        var (a, b) = Friends();
        var ha = Connect(a);
        ha.Invoke("SendPrivateMessage", b.Id, "hello", "Click");
        Assert.Equal("hello", ha.Received("sendPrivateMessage")[2].GetString());
        // b is offline, so the stored message stays unread.
        Assert.False(Messages(a.Email).Single().GetProperty("Read_YN").GetBoolean());
        var hb = Connect(b);
        Assert.Equal(1, hb.Received("onConnected")[2].EnumerateArray().Single().GetProperty("CountUnreadMsg").GetInt32());
        // A message of only spaces is not stored or delivered, so only two rows exist below.
        ha.Invoke("SendPrivateMessage", b.Id, "  ", "Click");
        ha.Invoke("SendPrivateMessage", b.Id, "hi", "Click");
        var got = hb.Received("sendPrivateMessage");
        Assert.Equal("hi", got[2].GetString());
        Assert.Equal(a.Id, got[0].GetInt32());
        var rows = Messages(a.Email);
        Assert.Equal(2, rows.Length);
        // The second message was marked read because b was connected when it arrived.
        Assert.True(rows[1].GetProperty("Read_YN").GetBoolean());
        Assert.Equal(b.Email, rows[1].GetProperty("ChatToEmailID").GetString());
        Assert.Equal(a.Name + " Tester", Site.Row("ChatPrivateMessageMaster", r => r.GetProperty("EmailID").GetString() == a.Email).GetProperty("UserName").GetString());
        ha.Disconnect(); hb.Disconnect();
    }

    [Fact]
    public void A_message_to_all_reaches_everyone_and_leaving_tells_the_others()
    {
        var (a, b) = Friends();
        var ha = Connect(a);
        var hb = Connect(b);
        ha.Invoke("SendMessageToAll", a.Name, "news");
        Assert.Equal("news", hb.Received("messageReceived")[1].GetString());
        Assert.Equal("news", ha.Received("messageReceived")[1].GetString());
        ha.Disconnect();
        Assert.Equal(a.Id, hb.Received("onUserDisconnected")[0].GetInt32());
        // Leaving clears the stored ConnectionID to null.
        Assert.Equal(JsonValueKind.Null, Site.Row("UserProfileModel", u => u.GetProperty("Mem_ID").GetInt32() == a.Id).GetProperty("ConnectionID").ValueKind);
        hb.Disconnect();
    }

    [Fact]
    public void A_friend_request_is_pushed_to_the_connected_receiver()
    {
        var a = Member.LoggedIn();
        var b = Member.LoggedIn();
        var hb = Connect(b);
        Assert.Equal("true", a.Web.Text("/User/SendRequest?tomem=" + b.Id));
        // The event name is spelled exactly as the client handler expects it.
        var push = hb.Received("puchFriendRequest");
        Assert.Equal(1, push[1].GetInt32());
        Assert.Equal(a.Id, push[0][0].GetProperty("Mem_ID").GetInt32());
        hb.Disconnect();
    }
}
