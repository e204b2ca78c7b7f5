/*
 * Drives the account pages and endpoints over HTTP, checking both what the site answers and what
 * it stores, read back through Site.Row and Site.MailTo. Each test gets a fresh Browser or a
 * Member that it disposes, and uses a random or per-member address so that rows found by email
 * belong to that test alone.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ChatSystem.Tests;

/// <summary>
/// xUnit runs the tests of one collection one at a time, so these tests never overlap with
/// CommunityTests, which names the same collection.
/// </summary>
[Collection("site")]
public class AccountTests
{
    [Fact]
    public void Register_saves_the_member_and_mails_the_confirmation_link()
    {
        using var m = Member.Registered();
        Assert.Contains("<form", m.Web.Text("/Account/registration"));
        var row = Site.Row("UserProfileModel", u => u.GetProperty("Email").GetString() == m.Email);
        // A just-registered member has status 1, and Email_confirm reads back as anything but JSON
        // true, so the account starts unconfirmed.
        Assert.Equal(1, row.GetProperty("Mem_Login_Status").GetInt32());
        Assert.NotEqual(System.Text.Json.JsonValueKind.True, row.GetProperty("Email_confirm").ValueKind);
        Assert.NotEmpty(m.ConfirmLink());
        // A taken address gets a quoted JSON message, while a free one gets "true", as the next
        // test shows.
        Assert.Equal("\"An account for " + m.Email + " already exists.\"", m.Web.PostText("/Account/CheckDuplicateEmail", ("Email", m.Email)));
    }

    [Fact]
    public void An_invalid_registration_returns_the_form_and_saves_nothing()
    {
        using var web = new Browser();
        // Ten hex characters of a new Guid keep the address unused, so the "true" at the duplicate
        // check proves the failed registration saved no row.
        string email = "x" + Guid.NewGuid().ToString("N")[..10] + "@example.com";
        // The passwords "a1" and "b2" differ, so validation fails and the form comes back.
        var r = web.Register("/Account/registration", ("Mem_Name", "Nobody"), ("Email", email), ("Password", "a1"), ("ConfirmPassword", "b2"));
        Assert.Contains("<form", r);
        Assert.Equal("true", web.PostText("/Account/CheckDuplicateEmail", ("Email", email)));
        // Matching passwords with an empty email show that the required-email message comes from
        // the email field alone.
        r = web.Register("/Account/registration", ("Mem_Name", "Nobody"), ("Email", ""), ("Password", "a1"), ("ConfirmPassword", "a1"));
        Assert.Contains("Email is required", r);
    }

    [Fact]
    public void Confirming_the_mail_verifies_the_account_once()
    {
        using var m = Member.Registered();
        // Before the mail link is followed, even the right password is refused with "-1".
        Assert.Equal("-1", m.Web.LogIn(m.Email, Member.Password));
        var r = m.Web.Get(m.ConfirmLink());
        Assert.Equal(HttpStatusCode.MovedPermanently, r.StatusCode);
        Assert.Contains("successfully verified", m.Web.Text(r.Headers.Location.OriginalString));
        // Following the link a second time reports the account as already verified on the home
        // page.
        m.Web.Get(m.ConfirmLink());
        Assert.Contains("already verify", m.Web.Text("/Home/Index"));
    }

    [Fact]
    public void Login_answers_where_to_go_or_minus_one()
    {
        using var m = Member.LoggedIn();
        using var other = new Browser();
        // A local url query value comes back as the target, and an absolute foreign URL falls back
        // to "/dashboard/".
        Assert.Equal("/shop/cart", other.LogIn(m.Email, Member.Password, "/Account/Index?url=/shop/cart"));
        Assert.Equal("/dashboard/", other.LogIn(m.Email, Member.Password, "/Account/Index?url=http://example.com/"));
        // A wrong password and an unknown address get the same "-1", so the answer never tells
        // which one failed.
        Assert.Equal("-1", other.LogIn(m.Email, "wrong"));
        Assert.Equal("-1", other.LogIn("nobody@example.com", Member.Password));
    }

    [Fact]
    public void Forgot_password_mails_the_password_to_a_known_address()
    {
        using var m = Member.Registered();
        using var web = new Browser();
        string page = web.Text("/Account/ForgotPassword");
        // The antiforgery token is taken from the form's hidden input and reused for both posts
        // below.
        string token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var r = web.Post("/Account/ForgetPass", ("__RequestVerificationToken", token), ("mailid", m.Email));
        Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
        Assert.Contains("Your password is: " + Member.Password, Site.MailTo(m.Email));
        Assert.Contains("not exist", web.PostText("/Account/ForgetPass", ("__RequestVerificationToken", token), ("mailid", "nobody@example.com")));
        // checkUserEmail echoes a known address and answers "-1" for an unknown one.
        Assert.Equal(m.Email, web.Text("/Account/checkUserEmail?email=" + m.Email));
        Assert.Equal("-1", web.Text("/Account/checkUserEmail?email=nobody@example.com"));
    }

    [Fact]
    public void The_session_filter_lets_only_a_logged_in_member_in_until_log_out()
    {
        using var web = new Browser();
        // Without a session, a page request is redirected to "/Home/Index", while an Ajax request
        // gets 401 with an empty body.
        Assert.Equal("/Home/Index", web.Get("/User/Edit").Headers.Location.OriginalString);
        var r = web.Ajax(HttpMethod.Get, "/User/getNotificationCount");
        Assert.Equal(HttpStatusCode.Unauthorized, r.StatusCode);
        Assert.Empty(r.Content.ReadAsStringAsync().Result);
        string album = "A" + Guid.NewGuid().ToString("N")[..10];
        Assert.Equal(HttpStatusCode.Unauthorized, web.Ajax(HttpMethod.Post, "/User/createMemAlbum", new StringContent("albumName=" + album, Encoding.UTF8, "application/x-www-form-urlencoded")).StatusCode);
        // The refused album post must leave no MemberAlbumModel row with that random name.
        Assert.Empty(MemberTests.Rows("MemberAlbumModel", a => a.GetProperty("Album_Name").GetString() == album));
        using var m = Member.LoggedIn();
        Assert.Equal(HttpStatusCode.OK, m.Web.Get("/User/Edit").StatusCode);
        Assert.Contains(m.Name, m.Web.Text("/dashboard/"));
        Assert.Equal(HttpStatusCode.Redirect, m.Web.Get("/Account/LogOut").StatusCode);
        // After LogOut, the same page redirects again, so the session is gone.
        Assert.Equal("/Home/Index", m.Web.Get("/User/Edit").Headers.Location.OriginalString);
    }
}
