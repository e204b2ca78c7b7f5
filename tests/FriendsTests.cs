/*
 * Exercises the friend, friend-profile and gallery endpoints of a running site through logged-in
 * Member browsers, checking both the HTTP replies and the rows the site writes to its JSON store.
 * The helpers at the top read those rows through Site.Row and the Rows helper imported from
 * MemberTests, so a test can turn a member-to-member request into the FriendList_Id that the
 * accept, reject and unfriend endpoints expect. Befriend chains a send and an accept. Album and
 * Upload set up gallery data before the photo tests act on it. Each test creates its own members.
 */
using System.Net;
using System.Text.Json;
using Xunit;
using static ChatSystem.Tests.MemberTests;

namespace ChatSystem.Tests;

[Collection("site")]
public class FriendsTests
{
    /// <summary>
    /// Body the site returns when a friend action is refused; the quotes are part of the expected
    /// text, so the reply is compared as a JSON-encoded string.
    /// </summary>
    const string Refused = "\"Opss ! Error.\"";

    /// <summary>
    /// Finds the request row whose Mem_id1 is the sender and Mem_id2 the recipient, and returns its
    /// FriendList_Id. The direction matters: RequestId(b, a) does not match a request that a sent
    /// to b.
    /// </summary>
    static int RequestId(Member from, Member to) => Site.Row("FriendRequestModel", r => r.GetProperty("Mem_id1").GetInt32() == from.Id && r.GetProperty("Mem_id2").GetInt32() == to.Id).GetProperty("FriendList_Id").GetInt32();

    /// <summary>
    /// True when no row with this FriendList_Id remains; unfriending and rejecting show up in the
    /// store as a deleted row, not as a new status.
    /// </summary>
    static bool Gone(int id) => Rows("FriendRequestModel", r => r.GetProperty("FriendList_Id").GetInt32() == id).Length == 0;

    /// <summary>
    /// Makes a and b friends and returns the request id. SendRequest takes the recipient's member
    /// id in tomem, while AcceptRequest takes the FriendList_Id in that same parameter, so the id
    /// has to be read from the store between the two calls.
    /// </summary>
    static int Befriend(Member a, Member b)
    {
        Assert.Equal("true", a.Web.Text("/User/SendRequest?tomem=" + b.Id));
        int id = RequestId(a, b);
        Assert.Equal("true", b.Web.Text("/User/AcceptRequest?tomem=" + id));
        return id;
    }

    /// <summary>
    /// Runs the people search as me and returns the parsed JSON array. The very large pageSize puts
    /// every match on page 0, and an empty prefix lists everyone the search admits.
    /// </summary>
    static JsonElement Find(Member me, string prefix) =>
        JsonDocument.Parse(me.Web.Text("/User/GetFreinds?pageIndex=0&pageSize=100000&tagprefix=" + prefix)).RootElement;

    /// <summary>
    /// All gallery photo rows owned by m, whatever album they belong to.
    /// </summary>
    static JsonElement[] Photos(Member m) => Rows("MemberPhotoModel", r => r.GetProperty("Mem_ID").GetInt32() == m.Id);

    /// <summary>
    /// Disk path of a photo: Content/images/gallery-photo/&lt;member id&gt;/&lt;Photo_Name&gt;
    /// under the site root.
    /// </summary>
    static string PhotoFile(JsonElement p) => Path.Combine(Site.Root, "Content/images/gallery-photo", p.GetProperty("Mem_ID").GetInt32() + "", p.GetProperty("Photo_Name").GetString());

    /// <summary>
    /// Creates an album and expects the reply "1", then reads the new Album_ID back by owner and
    /// name.
    /// </summary>
    static int Album(Member m, string name)
    {
        Assert.Equal("1", m.Web.PostText("/User/createMemAlbum", ("albumName", name)));
        return Site.Row("MemberAlbumModel", r => r.GetProperty("Mem_ID").GetInt32() == m.Id && r.GetProperty("Album_Name").GetString() == name).GetProperty("Album_ID").GetInt32();
    }

    /// <summary>
    /// Posts the file as the multipart field photos to the gallery upload handler for the given
    /// album and returns the raw reply. On success the reply is a path; when the file is refused it
    /// is "0".
    /// </summary>
    static string Upload(Member m, int album, string name, byte[] data) =>
        Send(m, "/Utility/Mem_photo_upload.ashx?album=" + album, MemberTests.Upload("photos", name, data));

    [Fact]
    public void Find_people_lists_other_confirmed_members_by_prefix_with_our_relation()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        using var unconfirmed = Member.Registered();
        // A fresh pair with no request between them reports status "0". A member who is only
        // registered does not appear in the search at all.
        Assert.Equal("0", Assert.Single(Find(a, b.Name).EnumerateArray()).GetProperty("status").GetString());
        Assert.Empty(Find(a, unconfirmed.Name).EnumerateArray());
        // The empty prefix lists other members, but never the searcher and never unconfirmed
        // members.
        var all = Find(a, "").EnumerateArray().Select(p => p.GetProperty("Mem_ID").GetInt32()).ToList();
        Assert.Contains(b.Id, all);
        Assert.DoesNotContain(a.Id, all);
        Assert.DoesNotContain(unconfirmed.Id, all);
        // The endpoint still answers OK when tagprefix is left out.
        Assert.Equal(HttpStatusCode.OK, a.Web.Get("/User/GetFreinds?pageIndex=0&pageSize=10").StatusCode);
        // Once a has sent a request, the same search row turns to status "4", and frndListId
        // carries that request's FriendList_Id.
        a.Web.Text("/User/SendRequest?tomem=" + b.Id);
        var found = Find(a, b.Name)[0];
        Assert.Equal("4", found.GetProperty("status").GetString());
        Assert.Equal(RequestId(a, b), found.GetProperty("frndListId").GetInt32());
    }

    [Fact]
    public void Only_the_member_asked_can_accept_a_request()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        using var c = Member.LoggedIn();
        a.Web.Text("/User/SendRequest?tomem=" + b.Id);
        int id = RequestId(a, b);
        // The recipient's dashboard counts the pending request and names the sender.
        string page = b.Web.Text("/dashboard/");
        Assert.Contains("Friend requests (1)", page);
        Assert.Contains(a.Name, page);
        // Neither the sender nor an outsider may accept. Only the recipient b gets "true", after
        // which the row's Status is 1.
        Assert.Equal(Refused, a.Web.Text("/User/AcceptRequest?tomem=" + id));
        Assert.Equal(Refused, c.Web.Text("/User/AcceptRequest?tomem=" + id));
        Assert.Equal("true", b.Web.Text("/User/AcceptRequest?tomem=" + id));
        Assert.Equal(1, Site.Row("FriendRequestModel", r => r.GetProperty("FriendList_Id").GetInt32() == id).GetProperty("Status").GetInt32());
    }

    [Fact]
    public void Either_side_can_unfriend_or_reject_and_no_one_else()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        using var c = Member.LoggedIn();
        int id = Befriend(a, b);
        // An outsider cannot unfriend, but either friend can. The friendship is rebuilt between
        // rounds because unfriending deletes the row, so id is refreshed from Befriend.
        Assert.Equal(Refused, c.Web.Text("/User/UnFriendRequest?tomem=" + id));
        Assert.Equal("true", a.Web.Text("/User/UnFriendRequest?tomem=" + id));
        Assert.True(Gone(id));
        id = Befriend(a, b);
        Assert.Equal("true", b.Web.Text("/User/UnFriendRequest?tomem=" + id));
        Assert.True(Gone(id));
        // Rejecting follows the same rule for a pending request: b is not a party to a→c and is
        // refused, while c may reject.
        a.Web.Text("/User/SendRequest?tomem=" + c.Id);
        id = RequestId(a, c);
        Assert.Equal(Refused, b.Web.Text("/User/RejectRequest?tomem=" + id));
        Assert.Equal("true", c.Web.Text("/User/RejectRequest?tomem=" + id));
        Assert.True(Gone(id));
    }

    [Fact]
    public void Mutual_friends_are_counted()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        using var c = Member.LoggedIn();
        // a–c and c–b are friends, so a and b share exactly one friend (c), while a and c share
        // none.
        Befriend(a, c);
        Befriend(c, b);
        Assert.Equal(1, Find(a, b.Name)[0].GetProperty("Mautualfrnd").GetInt32());
        Assert.Equal(0, Find(a, c.Name)[0].GetProperty("Mautualfrnd").GetInt32());
        // A pending a→b request does not change the mutual count between a and c.
        a.Web.Text("/User/SendRequest?tomem=" + b.Id);
        Assert.Equal(0, Find(a, c.Name)[0].GetProperty("Mautualfrnd").GetInt32());
    }

    [Fact]
    public void Friends_counts_friends_and_coming_birthdays_and_AllFriends_lists_them()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        Befriend(a, b);
        // A birth date exactly twenty years back falls today, and it counts as a coming birthday.
        b.Web.PostText("/User/BasicInfo", ("Mem_ID", b.Id + ""), ("Mem_Name", b.Name), ("Mem_DOB", DateTime.Now.AddYears(-20).ToString("yyyy-MM-dd")));
        Assert.Contains("Friends: 1, coming birthdays: 1", a.Web.Text("/User/Friends"));
        Assert.Contains(b.Name, a.Web.Text("/User/AllFriends"));
        // With the birthday moved a month ahead, the test expects 1 before December and 0 in
        // December, when the date one month on lies in the next year.
        b.Web.PostText("/User/BasicInfo", ("Mem_ID", b.Id + ""), ("Mem_Name", b.Name), ("Mem_DOB", DateTime.Now.AddYears(-20).AddMonths(1).ToString("yyyy-MM-dd")));
        string coming = "coming birthdays: " + (DateTime.Now.Month < 12 ? 1 : 0);
        Assert.Contains(coming, a.Web.Text("/User/Friends"));
        // b picks a as the friend to view. friends_profile/friends then shows a's counts, which
        // include b's birthday.
        b.Web.Text($"/User/friendProfile?frndid={a.Id}&frndimg=&frndname={a.Name}");
        Assert.Contains(coming, b.Web.Text("/friends_profile/friends"));
    }

    [Fact]
    public void A_chosen_friends_profile_shows_the_friends_own_data()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        Befriend(a, b);
        b.Web.PostText("/User/EducationInfo", ("Mem_ID", b.Id + ""), ("Edu_School", "Oxford"));
        Album(b, "Trip");
        // Before any friend has been picked, the friend profile index redirects home.
        Assert.Equal("/", a.Web.Get("/friends_profile/Index").Headers.Location.OriginalString);
        // friendProfile replies "1". The friends_profile pages then show b's email, education,
        // friend count, a friend list containing a, and an album with no photos.
        Assert.Equal("1", a.Web.Text($"/User/friendProfile?frndid={b.Id}&frndimg=&frndname={b.Name}"));
        Assert.Contains(b.Email, a.Web.Text("/friends_profile/profile"));
        Assert.Contains("School: Oxford", a.Web.Text("/friends_profile/education"));
        Assert.Contains("Friends: 1", a.Web.Text("/friends_profile/friends"));
        Assert.Contains(a.Name, a.Web.Text("/friends_profile/AllFriends"));
        Assert.Contains("Trip (0)", a.Web.Text("/friends_profile/gallery"));
    }

    [Fact]
    public void Albums_and_photos_are_made_named_covered_shown_and_removed()
    {
        using var m = Member.LoggedIn();
        int album = Album(m, "Trip");
        // The upload reply is a path relative to /User/gallery; resolving it and fetching the
        // absolute path must succeed.
        Assert.Equal(HttpStatusCode.OK, m.Web.Get(new Uri(new Uri(Site.Address, "/User/gallery"), Upload(m, album, "a.png", Png)).AbsolutePath).StatusCode);
        // saveClickImg takes the image as a base64 data URL. Together with the upload, this gives
        // one photo of Photo_Type 0 and one of type 1.
        Assert.Equal("1", m.Web.PostText("/User/saveClickImg", ("imgSrc", "data:image/png;base64," + Convert.ToBase64String(Png)), ("albumId", album + "")));
        var photos = Photos(m);
        Assert.Equal(new[] { 0, 1 }, photos.Select(p => p.GetProperty("Photo_Type").GetInt32()).OrderBy(t => t));
        Assert.All(photos, p => Assert.True(File.Exists(PhotoFile(p))));
        var first = photos.First(p => p.GetProperty("Photo_Type").GetInt32() == 0);
        // Public URL of the uploaded photo. It is used both to check that the photo is the album
        // cover and as the fileName the remove call takes.
        string src = $"/Content/images/gallery-photo/{m.Id}/{first.GetProperty("Photo_Name").GetString()}";
        Assert.Equal("1", m.Web.PostText("/User/coverAlbum", ("coverId", first.GetProperty("Photo_ID").GetInt32() + ""), ("albumId", album + "")));
        Assert.Equal("1", m.Web.PostText("/User/updateMemAlbum", ("albumName", "Holiday"), ("albumId", album + "")));
        // Another member's remove, rename and cover calls on m's album must not reply "1". The
        // later checks show that the album name and photos are unchanged.
        using (var other = Member.LoggedIn())
        {
            Assert.NotEqual("1", other.Web.PostText("/User/removeMemPhotosById", ("photoId", first.GetProperty("Photo_ID").GetInt32() + ""), ("fileName", src)));
            Assert.NotEqual("1", other.Web.PostText("/User/updateMemAlbum", ("albumName", "Mine"), ("albumId", album + "")));
            Assert.NotEqual("1", other.Web.PostText("/User/coverAlbum", ("coverId", "0"), ("albumId", album + "")));
        }
        // The album list shows the new name with its photo count, and the chosen cover image.
        string list = m.Web.Text($"/User/_get_album_list?userId={m.Id}&url=/User/gallery");
        Assert.Contains("Holiday (2)", list);
        Assert.Contains("<img src=\"" + src, list);
        Assert.Contains("Gallery Holiday", m.Web.Text("/User/gallery?album=" + album));
        Assert.Contains(src, m.Web.Text("/User/gallery"));
        // Removing the photo deletes both its row and its file, leaving only the taken photo.
        Assert.Equal("1", m.Web.PostText("/User/removeMemPhotosById", ("photoId", first.GetProperty("Photo_ID").GetInt32() + ""), ("fileName", src)));
        Assert.Single(Photos(m));
        Assert.False(File.Exists(PhotoFile(first)));
    }

    [Fact]
    public void Removing_an_album_removes_its_photos_and_their_files()
    {
        using var m = Member.LoggedIn();
        int gone = Album(m, "Gone"), kept = Album(m, "Kept");
        Upload(m, gone, "a.png", Png);
        Upload(m, kept, "b.png", Png);
        var photos = Photos(m);
        // The album parameter is spelled albumeId. Removing Gone drops its row and its photo,
        // while the photo in Kept stays.
        Assert.Equal("1", m.Web.PostText("/User/removeMemAlbumById", ("albumeId", gone + "")));
        Assert.Empty(Rows("MemberAlbumModel", r => r.GetProperty("Album_ID").GetInt32() == gone));
        var left = Assert.Single(Photos(m));
        Assert.Equal(kept, left.GetProperty("Album_ID").GetInt32());
        // Each photo's file exists exactly when the photo belonged to Kept.
        Assert.All(photos, p => Assert.Equal(p.GetProperty("Album_ID").GetInt32() == kept, File.Exists(PhotoFile(p))));
    }

    [Fact]
    public void The_gallery_upload_refuses_what_is_not_an_image()
    {
        using var m = Member.LoggedIn();
        int album = Album(m, "Trip");
        // The reply to the text file is not checked. The Png bytes sent under a .txt name are
        // refused with "0", so the name's extension decides.
        Upload(m, album, "note.txt", System.Text.Encoding.UTF8.GetBytes("hello"));
        Assert.Equal("0", Upload(m, album, "picture.txt", Png));
        // Neither attempt leaves a row, or a file in the member's gallery directory.
        Assert.Empty(Photos(m));
        Assert.Empty(Directory.GetFiles(Path.Combine(Site.Root, "Content/images/gallery-photo", m.Id + "")));
    }
}
