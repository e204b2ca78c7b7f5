/*
 * Integration tests for members' talent posts, driven over HTTP and the hub against the shared
 * running site. They cover adding posts with media, listing by keyword and page, sharing that
 * controls what a logged-out visitor sees, likes, editing, comment files, and hub-broadcast
 * comments that only their author may change. Each test makes fresh Members and a random keyword
 * so rows from other tests never match. Results are checked through page text, response bodies,
 * the site's JSON data rows and files written to disk.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace ChatSystem.Tests;

[Collection("site")]
public class TalentTests
{
    /// <summary>
    /// The bytes uploaded for any file name ending in .png; every other name is sent as a single
    /// byte 65.
    /// </summary>
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    /// <summary>
    /// Text fields become string parts. A non-null file name adds one file part under the given
    /// field name, carrying that file name.
    /// </summary>
    static MultipartFormDataContent Form(string name, string file, params (string, string)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (k, v) in fields) form.Add(new StringContent(v), k);
        if (file != null) form.Add(new ByteArrayContent(file.EndsWith(".png") ? Png : new byte[] { 65 }), name, file);
        return form;
    }

    /// <summary>
    /// Compares by ToString, so a number such as id 42 matches the JSON number 42, whose text is
    /// "42".
    /// </summary>
    static JsonElement Row(string type, string key, object value) => Site.Row(type, r => r.GetProperty(key).ToString() == value.ToString());

    static int AddPost(Member m, string text, string file = null)
    {
        // talentPostId 0 asks for a new post.
        var r = m.Web.Post("/my_talent/_addtalentPost", Form("TalentMedia", file, ("talentPostId", "0"), ("description", text)));
        // A successful add redirects to /my_talent/, which is visible only because the Browser
        // does not follow redirects.
        Assert.Equal("/my_talent/", r.Headers.Location.OriginalString);
        // Finds the new post by its exact description, which is why callers pass unique keyword
        // text.
        return Row("TalentPostModel", "Description", text).GetProperty("TalentPost_ID").GetInt32();
    }

    static string Key() => "k" + Guid.NewGuid().ToString("N")[..8];

    [Fact]
    public void My_posts_lists_only_my_posts_by_keyword_and_page()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        string k = Key();
        AddPost(a, k + " one");
        AddPost(a, k + " two");
        AddPost(b, k + " other");
        // The keyword filter on my posts counts a's two posts and leaves out b's post with the
        // same keyword.
        string page = a.Web.Text("/my_talent/?requestKey=" + k);
        Assert.Contains("2 posts", page);
        Assert.DoesNotContain(k + " other", page);
        // With page size 1, page 2 holds the first-added post, so this list puts the newest post
        // first.
        page = a.Web.Text("/my_talent/?pageSize=1&page=2&requestKey=" + k);
        Assert.Contains(k + " one", page);
        Assert.DoesNotContain(k + " two", page);
    }

    [Fact]
    public void All_posts_lists_every_members_posts_to_a_member()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        string k = Key();
        AddPost(a, k + " mine");
        // The upper-cased keyword still matches, so the search ignores case, and b's post shows
        // with b's name.
        AddPost(b, k.ToUpper() + " theirs");
        string page = a.Web.Text("/my_talent/talent_post?requestKey=" + k);
        Assert.Contains("2 posts", page);
        Assert.Contains(k.ToUpper() + " theirs", page);
        Assert.Contains(b.Name, page);
    }

    [Fact]
    public void A_visitor_sees_only_posts_their_author_shared()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        using var visitor = new Browser();
        string k = Key();
        int id = AddPost(a, k);
        // Another member's share request answers "1", yet the visitor's listing stays at 0 posts.
        Assert.Equal("1", b.Web.PostText("/my_talent/_updateShareTalentPostStatus", ("talentId", id + ""), ("shareStatus", "1")));
        Assert.Contains("0 posts", visitor.Text("/my_talent/talent_post?requestKey=" + k));
        Assert.Contains("No such post", visitor.Text("/my_talent/talent_post_detail?pid=" + id));
        // Once the author sets share status 1, the post appears for visitors; status 2 hides it
        // again.
        a.Web.PostText("/my_talent/_updateShareTalentPostStatus", ("talentId", id + ""), ("shareStatus", "1"));
        Assert.Contains("1 posts", visitor.Text("/my_talent/talent_post?requestKey=" + k));
        Assert.Contains(k, visitor.Text("/my_talent/talent_post_detail?pid=" + id));
        a.Web.PostText("/my_talent/_updateShareTalentPostStatus", ("talentId", id + ""), ("shareStatus", "2"));
        Assert.Contains("0 posts", visitor.Text("/my_talent/talent_post?requestKey=" + k));
    }

    [Fact]
    public void Add_stores_text_and_media_and_edit_changes_the_text_everywhere()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        Assert.Contains("_addtalentPost", a.Web.Text("/my_talent/add_talent"));
        string k = Key();
        int id = AddPost(a, k, "a.png");
        string media = Row("TalentPostMediaModel", "TalentPost_ID", id).GetProperty("MediaName").GetString();
        // Post media are stored under the author's member id, using the name kept in the media
        // row.
        Assert.True(File.Exists(Path.Combine(Site.Root, "Content/TalentPost/PostMedia", a.Id.ToString(), media)));
        // A newline is stored as <br>, while my posts page shows it as a newline again.
        Assert.Equal("1", a.Web.PostText("/my_talent/_updateTalentPost", ("talentPostId", id + ""), ("description", k + "\nnew")));
        Assert.Equal(k + "<br>new", Row("TalentPostModel", "TalentPost_ID", id).GetProperty("Description").GetString());
        // An edit from a member who is not the author is expected to leave the text unchanged, as
        // the next assertion checks.
        b.Web.PostText("/my_talent/_updateTalentPost", ("talentPostId", id + ""), ("description", "not mine"));
        Assert.Contains(k + "\nnew", a.Web.Text("/my_talent/"));
        // b's connection is opened before a invokes, so it is connected when the broadcast is
        // sent.
        var other = new HubClient(b.Web);
        new HubClient(a.Web).Invoke("_updateAllPlaceTalentPost", id, k + "<br>new");
        // Joins the received arguments, e.g. id 7 gives "7,<key><br>new".
        Assert.Equal(id + "," + k + "<br>new", string.Join(",", other.Received("_updateAllPlaceTalentPost").EnumerateArray()));
    }

    [Fact]
    public void Detail_shows_the_post_its_media_and_its_comment_box()
    {
        using var a = Member.LoggedIn();
        string k = Key();
        int id = AddPost(a, k, "b.txt");
        string media = Row("TalentPostMediaModel", "TalentPost_ID", id).GetProperty("MediaName").GetString();
        string page = a.Web.Text("/my_talent/talent_post_detail?pid=" + id);
        Assert.Contains(k, page);
        Assert.Contains($"/Content/TalentPost/PostMedia/{a.Id}/{media}", page);
        Assert.Contains("getTalentPostCommentByUser", page);
        // A post with an .exe file still exists, but its detail page shows no link to the file.
        Assert.DoesNotContain(".exe", a.Web.Text("/my_talent/talent_post_detail?pid=" + AddPost(a, Key(), "x.exe")));
    }

    [Fact]
    public void Like_toggles_my_like_and_share_is_stored()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        int id = AddPost(a, Key());
        // Each call toggles the caller's like and answers the new count: a gives 1, b gives 2, a
        // again gives 1.
        string Like(Member m) => m.Web.PostText("/my_talent/_addRemTalentPostLike", ("talentId", id + ""));
        Assert.Equal("1", Like(a));
        Assert.Equal("2", Like(b));
        Assert.Equal("1", Like(a));
        Assert.Equal("1", a.Web.PostText("/my_talent/_updateShareTalentPostStatus", ("talentId", id + ""), ("shareStatus", "1")));
        string page = a.Web.Text("/my_talent/talent_post_detail?pid=" + id);
        Assert.Contains($"id=\"likes-{id}\">1<", page);
        Assert.Contains($"id=\"share-{id}\">1<", page);
    }

    [Fact]
    public void A_comment_reaches_everyone_with_its_files_and_the_author_deletes_it()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        int id = AddPost(a, Key());
        // The upload answers a JSON string of stored names starting with '/', kept under the
        // post's id.
        string names = JsonSerializer.Deserialize<string>(b.Web.Post("/my_talent/fileUploadInComment", Form("files", "c.txt", ("talentId", id + ""))).Content.ReadAsStringAsync().Result);
        Assert.True(File.Exists(Path.Combine(Site.Root, "Content/TalentPost/CommentMedia", id.ToString(), names.TrimStart('/'))));
        // An .exe upload answers an empty JSON string.
        Assert.Equal("\"\"", b.Web.Post("/my_talent/fileUploadInComment", Form("files", "x.exe", ("talentId", id + ""))).Content.ReadAsStringAsync().Result);
        using (var anonymous = new Browser())
            Assert.DoesNotContain(".txt", anonymous.Post("/my_talent/fileUploadInComment", Form("files", "c.txt", ("talentId", id + ""))).Content.ReadAsStringAsync().Result);
        var hubA = new HubClient(a.Web);
        var hubB = new HubClient(b.Web);
        // Comment id 0 means a new comment.
        hubB.Invoke("getTalentPostCommentByUser", 0, b.Id, b.Name, "", id, "nice " + names);
        // The first argument of the broadcast is the new comment's id.
        int comment = hubA.Received("updateTalentPostCommentInAllPlaces")[0].GetInt32();
        // In the copy b receives, the sixth argument is 1.
        Assert.Equal(1, hubB.Received("updateTalentPostCommentInAllPlaces")[5].GetInt32());
        Assert.Contains("nice " + names, a.Web.Text("/my_talent/talent_post_detail?pid=" + id));
        hubB.Invoke("deleteTalentPostCommentByMem", comment, b.Id);
        Assert.Equal(comment, hubA.Received("deleteCommentFromAll")[0].GetInt32());
        Assert.DoesNotContain("nice", a.Web.Text("/my_talent/talent_post_detail?pid=" + id));
    }

    [Fact]
    public void Only_the_author_changes_or_deletes_a_comment()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        int id = AddPost(a, Key());
        var hubB = new HubClient(b.Web);
        hubB.Invoke("getTalentPostCommentByUser", 0, b.Id, b.Name, "", id, "by b");
        int comment = hubB.Received("updateTalentPostCommentInAllPlaces")[0].GetInt32();
        var hubA = new HubClient(a.Web);
        // a targeting b's comment gets a broadcast with id 0, so nothing was changed.
        hubA.Invoke("getTalentPostCommentByUser", comment, a.Id, a.Name, "", id, "changed by a");
        Assert.Equal(0, hubA.Received("updateTalentPostCommentInAllPlaces")[0].GetInt32());
        hubA.Invoke("deleteTalentPostCommentByMem", comment, a.Id);
        // Neither delete from a removes b's comment. Otherwise the Row lookup below would find no
        // comment and throw.
        hubA.Invoke("deleteTalentPostCommentByMem", comment, b.Id);
        hubB.Invoke("getTalentPostCommentByUser", comment, b.Id, b.Name, "", id, "edited by b");
        Assert.Equal("edited by b", Row("TalentPostCommentModel", "TalentComment_ID", comment).GetProperty("Comment").GetString());
    }
}
