/*
 * Exercises the community, group, topic, comment, experience and upload endpoints with logged-in
 * members, checking the text answers, the stored rows read through Site.Row, and the files written
 * under Site.Root. The static helpers build the fixtures: NewGroup makes a community and then a
 * group in it, NewTopic posts a multipart topic and finds its id by name, Upload posts one file
 * and returns the redirect target or the body, and Stored maps a "/Content/" address to a path on
 * disk. Names come from New, so lookups by name hit only the current test's rows. Tests with two
 * members check what a non-owner may not do.
 */
using System.Net;
using Xunit;

namespace ChatSystem.Tests;

[Collection("site")]
public class CommunityTests
{
    /// <summary>
    /// These bytes are sent for any upload whose file name ends in ".png"; other names get the
    /// three bytes 1, 2, 3 instead.
    /// </summary>
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGM4wcUFRAwQCgAbFgNxOExuRAAAAABJRU5ErkJggg==");

    /// <summary>
    /// "N" plus the first 8 hex characters of a new Guid, for example "N3f2a9c01", unique enough to
    /// find rows by name.
    /// </summary>
    static string New() => "N" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// An id of "0" asks for a new community; the body that comes back is its id, which is passed
    /// as memComm so that the group lands in that community, and the group post's body is parsed as
    /// the new group's id.
    /// </summary>
    static int NewGroup(Member m, string name)
    {
        string comm = m.Web.PostText("/community/_add_new_community", ("id", "0"), ("Mem_IndustryId", "1"), ("BusTypeId", "1"), ("communityName", "C" + name));
        return int.Parse(m.Web.PostText("/community/_add_new_groups", ("groupId", "0"), ("memComm", comm), ("groupName", name)));
    }

    /// <summary>
    /// Each tuple is (form field, file name, bytes), and several may share one field, as the three
    /// TopicDocument files do. Success redirects to "/community/group_profile". The id is then
    /// looked up by topic name, so the name must be unique.
    /// </summary>
    static int NewTopic(Member m, int group, string name, params (string, string, byte[])[] files)
    {
        var form = new MultipartFormDataContent { { new StringContent("0"), "topicId" }, { new StringContent(group + ""), "grId" },
            { new StringContent(name), "topicName" }, { new StringContent("first\nsecond"), "description" } };
        foreach (var (field, file, data) in files) form.Add(new ByteArrayContent(data), field, file);
        Assert.Equal("/community/group_profile", m.Web.Post("/community/_addGroupTopic", form).Headers.Location.OriginalString);
        return Site.Row("GroupTopicModel", t => t.GetProperty("TopicName").GetString() == name).GetProperty("Topic_ID").GetInt32();
    }

    static string Upload(Browser web, string url, string field, string file, params (string, string)[] fields)
    {
        // The file content depends only on the extension: PNG bytes for ".png", otherwise three
        // arbitrary bytes.
        var form = new MultipartFormDataContent { { new ByteArrayContent(file.EndsWith(".png") ? Png : new byte[] { 1, 2, 3 }), field, file } };
        foreach (var (k, v) in fields) form.Add(new StringContent(v), k);
        var r = web.Post(url, form);
        // A 302 Found means the handler redirected, so its target is returned; any other status
        // returns the response body.
        return r.StatusCode == HttpStatusCode.Found ? r.Headers.Location.OriginalString : r.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// The path is cut from just after the first "/" of "/Content/". For "/Content/a/b.png" that
    /// gives "Content/a/b.png", which is joined to Site.Root. If "/Content/" is absent, IndexOf
    /// gives -1 and the whole address is used.
    /// </summary>
    static bool Stored(string address) => File.Exists(Path.Combine(Site.Root, address.Substring(address.IndexOf("/Content/") + 1)));

    [Fact]
    public void A_member_adds_finds_renames_and_deactivates_communities()
    {
        using var m = Member.LoggedIn();
        Assert.Contains("Information Technology</option>", m.Web.Text("/community/Index"));
        string id = m.Web.PostText("/community/_add_new_community", ("id", "0"), ("Mem_IndustryId", "1"), ("BusTypeId", "2"), ("communityName", "Coders"));
        m.Web.PostText("/community/_add_new_community", ("id", "0"), ("Mem_IndustryId", "2"), ("BusTypeId", "1"), ("communityName", "Builders"));
        // Posting an existing id updates that community and answers the same id instead of a new
        // one.
        Assert.Equal(id, m.Web.PostText("/community/_add_new_community", ("id", id), ("Mem_IndustryId", "1"), ("BusTypeId", "2"), ("communityName", "Coders Two")));
        string page = m.Web.Text("/community/_view_member_communities?requestKey=two");
        Assert.Contains("Coders Two</a></td><td>Information Technology</td><td>Partnership", page);
        // requestKey "two" matches only "Coders Two" of the member's two communities.
        Assert.Contains("1 found", page);
        // With one row per page, the count is still 2, so "found" counts every match, not just the
        // page shown.
        Assert.Contains("2 found", m.Web.Text("/community/_view_member_communities?pageSize=1&page=2"));
        Assert.Equal("1", m.Web.PostText("/community/_updateMemCommunityStatus", ("CommId", id), ("status", "0")));
        Assert.Contains("Inactive", m.Web.Text("/community/_view_member_communities?requestKey=two"));
    }

    [Fact]
    public void A_group_is_made_found_favoured_opened_and_given_a_picture()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        string name = New(), g = NewGroup(a, name) + "";
        Assert.Contains("<td>" + name + "</td>", a.Web.Text("/community/groups"));
        // Before any invitation, searching for b by name returns b's Mem_ID as JSON.
        Assert.Contains("\"Mem_ID\":" + b.Id + ",", a.Web.Text("/community/getAllMemberForGroup?groupId=" + g + "&keyword=" + b.Name));
        // b is not the group's owner, so adding himself is refused with "0", and so is creating a
        // group in a's community below.
        Assert.Equal("0", b.Web.PostText("/community/_add_Group_Member", ("memId", b.Id + ""), ("groupId", g), ("status", "1")));
        // The lambda re-reads the row on each call, so the later GroupImage check sees the state
        // after the uploads.
        var group = () => Site.Row("GroupModel", r => r.GetProperty("Group_ID").GetInt32() + "" == g);
        Assert.Equal("0", b.Web.PostText("/community/_add_new_groups", ("groupId", "0"), ("memComm", group().GetProperty("Community_ID") + ""), ("groupName", New())));
        Assert.Equal("1", a.Web.PostText("/community/_add_Group_Member", ("memId", b.Id + ""), ("groupId", g)));
        // Once invited, b no longer turns up in the member search and is listed as "(invited)".
        Assert.Equal("[]", a.Web.Text("/community/getAllMemberForGroup?groupId=" + g + "&keyword=" + b.Name));
        Assert.Contains(b.Name + " Tester (invited)", a.Web.Text("/community/_group_Members?groupId=" + g));
        Assert.Equal("1", a.Web.PostText("/community/_addFavouriteGroup", ("groupId", g)));
        Assert.Contains(name, a.Web.Text("/community/favourite_groups"));
        Assert.Equal("1", a.Web.PostText("/community/_updateGroupStatus", ("groupId", g), ("status", "0")));
        Assert.Contains("<td>Inactive</td>", a.Web.Text("/community/_view_communities_groups?keyword=" + name));
        // This call stores the group in the session, which is what lets group_profile render that
        // group's name.
        Assert.Equal("True", a.Web.Text($"/community/makeSessionForGroup?groupMemId=0&groupId={g}&groupImg=&groupName={name}"));
        Assert.Contains("<h2>" + name + "</h2>", a.Web.Text("/community/group_profile"));
        // A ".txt" file still redirects to group_profile but sets no image, as the absent
        // "GroupProfile/" path shows.
        Assert.Equal("/community/group_profile", Upload(a.Web, "/community/uploadGroupImage", "GroupImg", "x.txt", ("GroupId", g), ("currImage", "")));
        Assert.DoesNotContain("GroupProfile/" + g, a.Web.Text("/community/group_profile"));
        Upload(b.Web, "/community/uploadGroupImage", "GroupImg", "p.png", ("GroupId", g), ("currImage", ""));
        // b's upload to a's group leaves GroupImage empty; only the owner's upload that follows is
        // saved.
        Assert.Equal("", group().GetProperty("GroupImage").ToString());
        Upload(a.Web, "/community/uploadGroupImage", "GroupImg", "p.png", ("GroupId", g), ("currImage", ""));
        string img = System.Text.RegularExpressions.Regex.Match(a.Web.Text("/community/group_profile"), "/Content/Group-Media/GroupProfile/" + g + "/[^\"]+png").Value;
        Assert.True(Stored(img), img);
    }

    [Fact]
    public void A_group_topic_keeps_its_media_is_listed_changed_shared_and_takes_comment_files()
    {
        using var a = Member.LoggedIn();
        int g = NewGroup(a, New());
        string name = New();
        // The ".exe" document is given alongside allowed types to check that it alone is dropped.
        int t = NewTopic(a, g, name, ("TopicImages", "p.png", Png), ("TopicVideos", "v.mp4", new byte[] { 1 }), ("TopicDocument", "d.txt", new byte[] { 2 }), ("TopicDocument", "q.png", Png), ("TopicDocument", "x.exe", new byte[] { 3 }));
        string detail = a.Web.Text("/community/group_topic_detail?topicId=" + t);
        Assert.Contains("first\nsecond", detail);
        Assert.DoesNotContain(".exe", detail);
        // Images, videos and documents each go into their own folder under the author's member id.
        foreach (var kind in new[] { "images", "videos", "documents" })
            Assert.Contains("/Content/Group-Media/" + kind + "/" + a.Id + "/", detail);
        // Every media link on the detail page must point to a file that really exists on disk.
        Assert.All(System.Text.RegularExpressions.Regex.Matches(detail, "/Content/Group-Media/\\w+/" + a.Id + "/[^\"]+"), l => Assert.True(Stored(l.Value), l.Value));
        // A successful topic update answers the topic id.
        Assert.Equal(t + "", a.Web.PostText("/community/_updateGroupTopic", ("topicId", t + ""), ("topicName", name + "b"), ("description", "changed")));
        string list = a.Web.Text($"/community/_view_group_topics?grId={g}&keyword=changed");
        Assert.Contains("<b>" + name + "b</b>", list);
        // The keyword "changed" matches the new description, so the list finds exactly this topic.
        Assert.Contains("1 found", list);
        Assert.Equal("1", a.Web.PostText("/community/_updateShareGroupTopicStatsu", ("topicId", t + ""), ("shareStatus", "1"), ("topicType", "0")));
        Assert.Contains("<span id=\"grShare\">1</span>", a.Web.Text("/community/_groupTopicsComments?grTopicId=" + t));
        // The answer is a quoted path; trimming quotes and slashes leaves the stored name under
        // CommentMedia/{topic}.
        string names = Upload(a.Web, "/community/fileUploadInComment", "files", "c.png", ("topicId", t + "")).Trim('"', '/');
        Assert.True(Stored($"/Content/Group-Media/CommentMedia/{t}/{names}"), names);
        // A rejected ".exe" answers an empty JSON string.
        Assert.Equal("\"\"", Upload(a.Web, "/community/fileUploadInComment", "files", "x.exe", ("topicId", t + "")));
    }

    [Fact]
    public void A_comment_reaches_every_connection_and_only_its_author_deletes_it()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        int t = NewTopic(a, NewGroup(a, New()), New());
        // The detail page's script calls the hub method getCommentByUser, which the HubClient
        // calls below call directly.
        Assert.Contains("grHub.invoke('getCommentByUser'", a.Web.Text("/community/group_topic_detail?topicId=" + t));
        var hubA = new HubClient(a.Web);
        var hubB = new HubClient(b.Web);
        hubB.Invoke("getCommentByUser", 0, b.Id, b.Name, "/img", t, "hello all", 0);
        var toA = hubA.Received("updateCommentInAllPlaces");
        // In the broadcast arguments, index 0 is the new comment id and index 4 is the text.
        int c = toA[0].GetInt32();
        Assert.Equal("hello all", toA[4].GetString());
        Assert.Equal(0, toA[5].GetInt32());
        // Index 5 differs by receiver: 0 at a's connection and 1 at b's, the author's.
        Assert.Equal(1, hubB.Received("updateCommentInAllPlaces")[5].GetInt32());
        hubA.Invoke("deleteCommentByMem", c, a.Id);
        // a asks to delete b's comment, once with a's own id and once with b's id; neither call
        // removes it, as the page shows next.
        hubA.Invoke("deleteCommentByMem", c, b.Id);
        Assert.Contains("hello all", a.Web.Text("/community/_groupTopicsComments?grTopicId=" + t));
        hubB.Invoke("deleteCommentByMem", c, b.Id);
        // Only b's own connection with b's id deletes it, and every connection, a's included, then
        // gets deleteCommentFromAll with the comment id.
        Assert.Equal(c, hubA.Received("deleteCommentFromAll")[0].GetInt32());
        Assert.DoesNotContain("hello all", a.Web.Text("/community/_groupTopicsComments?grTopicId=" + t));
        hubA.Disconnect();
        hubB.Disconnect();
    }

    [Fact]
    public void An_experience_of_a_service_is_listed_by_category_and_shown()
    {
        using var m = Member.LoggedIn();
        Assert.Contains(">Home plumbing repair</option>", m.Web.Text("/community/Services_Experience?catId=2"));
        string text = New();
        var r = m.Web.Post("/community/_addExperienceTopic", ("topicId", "0"), ("grId", "0"), ("ServiceCat", "2"), ("serviceId", "1"), ("description", text));
        // The redirect goes back to the list for the posted category.
        Assert.Equal("/community/Services_Experience?CatId=2", r.Headers.Location.OriginalString);
        string list = m.Web.Text("/community/_get_services_list?catId=2&keyword=" + text);
        Assert.Contains("<b>Home plumbing repair</b> by " + m.Name, list);
        Assert.Contains("1 found", list);
        // The same keyword under category 3 finds nothing, so the list filters by category as well
        // as text.
        Assert.Contains("0 found", m.Web.Text("/community/_get_services_list?catId=3&keyword=" + text));
        // Experience topics are stored as GroupTopicModel rows, found here by their random
        // description.
        int id = Site.Row("GroupTopicModel", t => t.GetProperty("Description").GetString() == text).GetProperty("Topic_ID").GetInt32();
        Assert.Contains(text, m.Web.Text("/community/group_experience_detail?topicId=" + id));
    }

    [Theory]
    [InlineData("fileUpload")]
    [InlineData("GroupTopicCommentMedia")]
    public void The_upload_handlers_store_files_by_type_and_answer_the_address(string handler)
    {
        using var web = new Browser();
        // Both handlers are called by an anonymous browser, and each takes a video and a plain
        // file.
        string video = Upload(web, "/Utility/" + handler + ".ashx", "f", "v.mp4"), file = Upload(web, "/Utility/" + handler + ".ashx", "f", "d.txt");
        Assert.Contains("/Content/sharedFiles/audioVideo/", video);
        Assert.Contains("/Content/sharedFiles/files/", file);
        Assert.True(Stored(video) && Stored(file), video + " " + file);
        // For an ".exe" the answer holds no "/Content/" address, so nothing is stored.
        Assert.DoesNotContain("/Content/", Upload(web, "/Utility/" + handler + ".ashx", "f", "x.exe"));
    }

    [Fact]
    public void Missing_industry_type_community_or_name_answers_minus_one()
    {
        using var m = Member.LoggedIn();
        // Each tuple leaves out one field: industry -1, type -1, or an empty name.
        foreach (var (industry, type, name) in new[] { ("-1", "1", "X"), ("1", "-1", "X"), ("1", "1", "") })
            Assert.Equal("-1", m.Web.PostText("/community/_add_new_community", ("id", "0"), ("Mem_IndustryId", industry), ("BusTypeId", type), ("communityName", name)));
        Assert.Equal("-1", m.Web.PostText("/community/_add_new_groups", ("groupId", "0"), ("memComm", "-1"), ("groupName", "X")));
        Assert.Equal("-1", m.Web.PostText("/community/_add_new_groups", ("groupId", "0"), ("memComm", "1"), ("groupName", "")));
        // A new member's list still shows 0 found, so none of the refused posts saved a community.
        Assert.Contains("0 found", m.Web.Text("/community/_view_member_communities"));
    }

    [Fact]
    public void A_like_toggles_per_member()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        string t = NewTopic(a, NewGroup(a, New()), New()) + "";
        // Each call toggles the caller's like and answers the new total: a gives 1, b gives 2, and
        // a again removes a's like, leaving 1.
        Assert.Equal("1", a.Web.PostText("/community/_addRemGroupTopicLike", ("topicId", t), ("TopicCat", "0")));
        Assert.Equal("2", b.Web.PostText("/community/_addRemGroupTopicLike", ("topicId", t), ("TopicCat", "0")));
        Assert.Equal("1", a.Web.PostText("/community/_addRemGroupTopicLike", ("topicId", t), ("TopicCat", "0")));
        Assert.Contains("<span id=\"grLikes\">1</span>", a.Web.Text("/community/_groupTopicsComments?grTopicId=" + t));
    }

    [Fact]
    public void The_invitation_count_falls_when_an_invitation_is_accepted_or_declined()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        string g1 = NewGroup(a, New()) + "", g2 = NewGroup(a, New()) + "";
        a.Web.PostText("/community/_add_Group_Member", ("memId", b.Id + ""), ("groupId", g1));
        a.Web.PostText("/community/_add_Group_Member", ("memId", b.Id + ""), ("groupId", g2));
        Assert.Equal("2", b.Web.Text("/community/getNewInvitionCountByMemId"));
        // Finds b's membership row for group g, whose id the status updates require.
        int GrMem(string g) => Site.Row("GroupMemberModel", r => r.GetProperty("Group_ID").GetInt32() + "" == g && r.GetProperty("Mem_ID").GetInt32() == b.Id).GetProperty("GroupMem_ID").GetInt32();
        // a cannot accept the invitation for b, so the answer is "0"; b's own accept answers "1"
        // and lowers b's count to 1.
        Assert.Equal("0", a.Web.PostText("/community/memGroupStatusUpdate", ("Status", "1"), ("groupId", g1), ("GrMemId", GrMem(g1) + "")));
        Assert.Equal("1", b.Web.PostText("/community/memGroupStatusUpdate", ("Status", "1"), ("groupId", g1), ("GrMemId", GrMem(g1) + "")));
        Assert.Equal("1", b.Web.Text("/community/getNewInvitionCountByMemId"));
        // Status 0 declines, which brings the count to 0.
        Assert.Equal("1", b.Web.PostText("/community/memGroupStatusUpdate", ("Status", "0"), ("groupId", g2), ("GrMemId", GrMem(g2) + "")));
        Assert.Equal("0", b.Web.Text("/community/getNewInvitionCountByMemId"));
        Assert.DoesNotContain("(invited)", a.Web.Text("/community/_group_Members?groupId=" + g1));
        // After accepting, b is no longer marked invited in g1; after declining, b is gone from
        // g2's member list.
        Assert.DoesNotContain(b.Name, a.Web.Text("/community/_group_Members?groupId=" + g2));
    }
}
