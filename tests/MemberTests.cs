/*
 * Tests the member profile endpoints and holds helpers that the other test classes reuse: the Png
 * bytes, a one-part multipart builder, a reader for the site's JSON row files, and a blocking
 * post. Rows reads App_Data/db/<type>.json from the site root on every call, so it sees writes
 * made by earlier requests. Mine narrows rows to one member by Mem_ID. Each test drives the site
 * through a logged-in member's browser, then checks the reply, the stored row, and often a page
 * that shows the saved value.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace ChatSystem.Tests;

[Collection("site")]
public class MemberTests
{
    /// <summary>
    /// Image bytes shared by the upload tests here and in FriendsTests.
    /// </summary>
    public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    /// <summary>
    /// Builds a multipart body with a single file part under the given form field and file name.
    /// </summary>
    public static MultipartFormDataContent Upload(string field, string name, byte[] data) =>
        new MultipartFormDataContent { { new ByteArrayContent(data), field, name } };

    /// <summary>
    /// Returns the rows of one stored type that match the predicate. A type with no file yet counts
    /// as having no rows, so tests can assert emptiness before anything has been stored.
    /// </summary>
    public static JsonElement[] Rows(string type, Func<JsonElement, bool> match)
    {
        string file = Path.Combine(Site.Root, "App_Data/db", type + ".json");
        return File.Exists(file) ? JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateArray().Where(match).ToArray() : new JsonElement[0];
    }

    /// <summary>
    /// Posts as the member and blocks until the body text is read.
    /// </summary>
    public static string Send(Member m, string url, HttpContent content) => m.Web.Post(url, content).Content.ReadAsStringAsync().Result;

    static bool Mine(JsonElement r, Member m) => r.GetProperty("Mem_ID").GetInt32() == m.Id;

    [Fact]
    public void Basic_and_contact_info_are_saved_and_the_session_name_follows()
    {
        using var m = Member.LoggedIn();
        Assert.Contains("action=\"/User/BasicInfo\"", m.Web.Text("/User/Edit"));
        // BasicInfo answers with a script that navigates away. The dashboard heading then shows
        // the new first name, so the session's name follows the saved one.
        Assert.Contains("window.location", m.Web.PostText("/User/BasicInfo", ("Mem_ID", m.Id + ""), ("Mem_Name", "Renamed"), ("Mem_LName", m.Name), ("Mem_Gender", "F")));
        Assert.Contains("<h2>Renamed " + m.Name + "</h2>", m.Web.Text("/dashboard/"));
        // ContactInfo replies with the form refilled with the saved values; gender and fax are
        // then checked in the stored row.
        Assert.Contains("value=\"555\"", m.Web.PostText("/User/ContactInfo", ("Mem_ID", m.Id + ""), ("Mem_Tel", "555"), ("Mem_Fax", "556")));
        var row = Site.Row("UserProfileModel", u => Mine(u, m));
        Assert.Equal("F", row.GetProperty("Mem_Gender").GetString());
        Assert.Equal("556", row.GetProperty("Mem_Fax").GetString());
    }

    [Fact]
    public void Education_is_created_the_first_time_and_updated_after()
    {
        using var m = Member.LoggedIn();
        // Two posts for one member leave a single education row, holding the second school.
        m.Web.PostText("/User/EducationInfo", ("Mem_ID", m.Id + ""), ("Edu_School", "First"));
        m.Web.PostText("/User/EducationInfo", ("Mem_ID", m.Id + ""), ("Edu_School", "Second"), ("Edu_Degree", "BSc"));
        var rows = Rows("UserEducationModel", r => Mine(r, m));
        Assert.Equal("Second", Assert.Single(rows).GetProperty("Edu_School").GetString());
        Assert.Contains("School: Second", m.Web.Text("/User/education"));
    }

    [Fact]
    public void The_password_changes_only_when_the_old_one_matches()
    {
        using var m = Member.LoggedIn();
        // A wrong old password leaves the stored Password field equal to Member.Password. With the
        // right one, a new browser can log in with the new password and is sent to the dashboard.
        Assert.Contains("Old Password Do not Match", m.Web.PostText("/User/ResetPasswrod", ("Mem_ID", m.Id + ""), ("Old_Password", "wrong"), ("New_password", "other1")));
        Assert.Equal(Member.Password, Site.Row("UserProfileModel", u => Mine(u, m)).GetProperty("Password").GetString());
        Assert.Contains("Update Successfully", m.Web.PostText("/User/ResetPasswrod", ("Mem_ID", m.Id + ""), ("Old_Password", Member.Password), ("New_password", "other1")));
        using var web = new Browser();
        Assert.Equal("/dashboard/", web.LogIn(m.Email, "other1"));
    }

    [Fact]
    public void The_security_answer_is_created_then_updated()
    {
        using var m = Member.LoggedIn();
        // UserSec_ID 0 creates the answer. The row's id is then read from the edit page's hidden
        // field and posted back, so the second call updates instead of adding, as the single row
        // shows.
        m.Web.PostText("/User/ChangeSecurity", ("UserSec_ID", "0"), ("Mem_ID", m.Id + ""), ("SecQuestion_ID", "1"), ("SecAnswer", "Rex"));
        string edit = m.Web.Text("/User/Edit");
        Assert.Contains("What is the name of your first pet?", edit);
        string id = Regex.Match(edit, "name=\"UserSec_ID\" value=\"(\\d+)\"").Groups[1].Value;
        m.Web.PostText("/User/ChangeSecurity", ("UserSec_ID", id), ("Mem_ID", m.Id + ""), ("SecQuestion_ID", "2"), ("SecAnswer", "Paris"));
        var row = Assert.Single(Rows("UserSecurityAnsModel", r => Mine(r, m)));
        Assert.Equal(2, row.GetProperty("SecQuestion_ID").GetInt32());
        Assert.Equal("Paris", row.GetProperty("SecAnswer").GetString());
    }

    [Fact]
    public void Another_members_id_reaches_nothing_of_theirs()
    {
        using var m = Member.LoggedIn();
        using var b = Member.LoggedIn();
        // b gets a security answer, an album and a request, so each holds something m could reach
        // by passing b's id.
        b.Web.PostText("/User/ChangeSecurity", ("UserSec_ID", "0"), ("Mem_ID", b.Id + ""), ("SecQuestion_ID", "1"), ("SecAnswer", "Rex"));
        b.Web.PostText("/User/createMemAlbum", ("albumName", "Kept"));
        var r = RequestTests.Submit(b);
        Assert.DoesNotContain("Rex", m.Web.Text("/User/_SecurityQue?userid=" + b.Id));
        // Every form gets the same extra fields so each endpoint has what it reads. All of them
        // carry b's Mem_ID while m is the one logged in.
        foreach (var (url, field) in new[] { ("BasicInfo", "Mem_Name"), ("ContactInfo", "Mem_Tel"), ("EducationInfo", "Edu_School"), ("ChangeSecurity", "SecAnswer"), ("ResetPasswrod", "New_password") })
            m.Web.PostText("/User/" + url, ("Mem_ID", b.Id + ""), (field, "Other"), ("Mem_Fax", ""), ("SecQuestion_ID", "1"), ("Old_Password", Member.Password));
        Assert.DoesNotContain("Other", b.Web.Text("/User/Edit"));
        Assert.Equal(Member.Password, Site.Row("UserProfileModel", u => Mine(u, b)).GetProperty("Password").GetString());
        // Share and cancel calls from a non-owner leave the share id and the status at 1.
        m.Web.PostText("/User/share_request", ("shareId", "3"), ("Request_History_ID", r.Id));
        m.Web.PostText("/User/cancel_request", ("Request_History_ID", r.Id));
        var h = RequestTests.Row("RequestDetailHistoryModel", "Request_History_ID", r.Id);
        Assert.Equal((1, 1), (h.GetProperty("Request_Share_ID").GetInt32(), h.GetProperty("Request_Status").GetInt32()));
        // Removing b's album while logged in as m leaves the album in place.
        m.Web.PostText("/User/removeMemAlbumById", ("albumeId", Site.Row("MemberAlbumModel", a => Mine(a, b)).GetProperty("Album_ID") + ""));
        Assert.Single(Rows("MemberAlbumModel", a => Mine(a, b)));
    }

    [Fact]
    public void A_new_profile_picture_is_stored_and_the_previous_file_deleted()
    {
        using var m = Member.LoggedIn();
        string first = JsonSerializer.Deserialize<string>(Send(m, "/User/UploadProfilePic", Upload("MyImages", "a.png", Png)));
        // Keeps the two uploads more than a second apart. The checks need the second upload to get
        // its own file, distinct from the first, which must be deleted.
        Thread.Sleep(1100);
        string second = JsonSerializer.Deserialize<string>(Send(m, "/User/UploadProfilePic", Upload("MyImages", "b.png", Png)));
        Assert.StartsWith("/Profile_Pics/", second);
        Assert.False(File.Exists(Site.Root + first));
        Assert.True(File.Exists(Site.Root + second));
        Assert.Equal(second, Site.Row("UserProfileModel", u => Mine(u, m)).GetProperty("Mem_photo").GetString());
        Assert.Contains("src=\"" + second + "\"", m.Web.Text("/User/Edit"));
    }

    [Fact]
    public void The_login_status_is_stored_and_kept_in_the_session()
    {
        using var m = Member.LoggedIn();
        // The reply is "0" even though the status is stored and shown on the edit page.
        Assert.Equal("0", m.Web.PostText("/User/ChangeloginStatus", ("loginStatus", "3")));
        Assert.Equal(3, Site.Row("UserProfileModel", u => Mine(u, m)).GetProperty("Mem_Login_Status").GetInt32());
        Assert.Contains("Status 3", m.Web.Text("/User/Edit"));
    }

    [Fact]
    public void Becoming_a_service_provider_creates_it_with_a_mail_then_updates_it()
    {
        using var m = Member.LoggedIn();
        (string, string)[] Form(string id, string name) => new[] { ("ServiceProvider_ID", id), ("ServiceProvider_Name", name), ("ServiceProvider_Address", "Main St"),
            ("Mem_CountryID", "1"), ("Mem_StateID", "1"), ("Mem_CityID", "1"), ("ServiceProvider_Zip", "1"), ("ServiceProvider_Tel", "1"), ("ServiceProvider_Fax", "1"),
            ("Mem_IndustryId", "1"), ("BusTypeId", "1"), ("CommunityId", "0"), ("ServiceProvider_Email", "sp" + m.Email), ("ServiceProvider_UserName", m.Name), ("ServiceProvider_Password", "pw1") };
        // Creating replies with a redirect script and sends a mail to the provider address.
        // Updating replies with JSON holding the id, and the provider page then shows the new
        // name.
        Assert.Equal("window.location = '/User/Edit?name=business'", m.Web.PostText("/User/BecomeServiceProvider", Form("0", "Acme")));
        Assert.NotNull(Site.MailTo("sp" + m.Email));
        int id = Site.Row("ServiceProviderModel", r => Mine(r, m)).GetProperty("ServiceProvider_ID").GetInt32();
        Assert.Contains("ServiceProvider_Id=" + id, m.Web.Text("/User/Edit?name=business"));
        Assert.Equal("{\"success_status\":" + id + "}", m.Web.PostText("/User/BecomeServiceProvider", Form(id + "", "Acme Two")));
        Assert.Contains("<dd>Acme Two</dd>", m.Web.Text("/service_provider/Index?ServiceProvider_Id=" + id));
    }

    [Fact]
    public void The_plain_pages_open()
    {
        using var m = Member.LoggedIn();
        // Each page must contain a heading tag.
        foreach (var url in new[] { "/User/live_support", "/User/order_history", "/User/order_detail/7", "/dashboard/Index", "/my_account/Index", "/Admin/support_chat" })
            Assert.Contains("<h", m.Web.Text(url));
    }
}
