/*
 * Tests the request feed, search, request submission, and the media, comments and ratings attached
 * to a submitted request, using seeded offers and providers and newly made members. Submit is the
 * shared entry point: it posts an offer id, checks the RN number format, and maps the number to
 * the Request_History_ID. The photo, movie, comment, rating and status tests pass that id on, and
 * MemberTests also calls Submit. Row finds a stored row by comparing a field's JSON text with a
 * string. Upload posts one multipart file part named file and returns the handler's reply.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ChatSystem.Tests;

[Collection("site")]
public class RequestTests
{
    /// <summary>
    /// Base64 image text, decoded for the upload handler and used as-is inside a data URL.
    /// </summary>
    const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4z8AARAwQCgAf7gP9i18U1AAAAABJRU5ErkJggg==";

    /// <summary>The member requests a seed offer (default: offer 2 of provider 2): its number and request id.</summary>
    internal static (string No, string Id) Submit(Member m, int offer = 2)
    {
        // The reply is the request number: RN, the current yyMM, then six digits. That number is
        // then looked up to get the history id.
        string no = m.Web.PostText("/Home/sumbitRequest", ("reqDetailId", offer.ToString()));
        Assert.Matches("^RN" + DateTime.Now.ToString("yyMM") + "\\d{6}$", no);
        return (no, Row("RequestDetailHistoryModel", "Request_Number", no).GetProperty("Request_History_ID").GetInt32().ToString());
    }

    /// <summary>
    /// JsonElement.ToString gives a number's digits and a string's raw text, so one string
    /// comparison serves both kinds of field.
    /// </summary>
    internal static System.Text.Json.JsonElement Row(string type, string field, string value) =>
        Site.Row(type, r => r.GetProperty(field).ToString() == value);

    static string Upload(Browser web, string url, string file, byte[] data)
    {
        var form = new MultipartFormDataContent();
        form.Add(new ByteArrayContent(data), "file", file);
        return web.Post(url, form).Content.ReadAsStringAsync().Result;
    }

    [Fact]
    public void The_feed_pages_public_requests_for_visitors_and_own_and_friends_requests_for_members()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        var first = Submit(a);
        var second = Submit(a);
        // With one request per page, page 2 holds the older request, so the feed runs newest
        // first; the total still reads 2 found.
        string page = a.Web.Text("/Home/Home?pageSize=1&page=2");
        Assert.Contains(first.No, page);
        Assert.DoesNotContain(second.No, page);
        Assert.Contains("2 found", page);
        // A visitor can find a request by its number.
        Assert.Contains("1 found", new Browser().Text("/Home/Home?requestKey=" + first.No));
        // b sees a's request only after becoming a's friend. The accept uses the request row whose
        // sender is a.
        Assert.DoesNotContain(first.No, b.Web.Text("/Home/Home"));
        a.Web.Post("/User/SendRequest", ("tomem", b.Id.ToString()));
        b.Web.Post("/User/AcceptRequest", ("tomem", Row("FriendRequestModel", "Mem_id1", a.Id.ToString()).GetProperty("FriendList_Id").ToString()));
        Assert.Contains(first.No, b.Web.Text("/Home/Home"));
    }

    [Fact]
    public void The_plain_pages_open()
    {
        using var web = new Browser();
        // Each page is only fetched; its text is not checked.
        foreach (var p in new[] { "Index", "About", "whats_new", "Policy", "Support", "ComingSoon", "profile", "Contact", "Login", "_my_account_dropdown" })
            web.Text("/Home/" + p);
    }

    [Fact]
    public void Contact_saves_and_mails_a_valid_message_and_returns_an_invalid_one()
    {
        using var web = new Browser();
        string name = "C" + Guid.NewGuid().ToString("N")[..10], email = name + "@example.com";
        // An empty email returns the form with the required-field message and stores nothing under
        // that name.
        Assert.Contains("Email field is required", web.PostText("/Home/Contact", ("Person_Name", name), ("Email", "")));
        string saved = Path.Combine(Site.Root, "App_Data/db/ContactUsModel.json");
        Assert.False(File.Exists(saved) && File.ReadAllText(saved).Contains(name));
        // A valid message redirects and shows a thank-you on the home page. It is also stored and
        // mailed to the sender's address.
        Assert.Equal(302, (int)web.Post("/Home/Contact", ("Person_Name", name), ("Email", email), ("Message", "Hello")).StatusCode);
        Assert.Contains(name + " ! Thank You", web.Text("/Home/Index"));
        Assert.Equal("Hello", Row("ContactUsModel", "Email", email).GetProperty("Message").GetString());
        Assert.Contains("Hello", Site.MailTo(email));
    }

    [Fact]
    public void The_detail_pages_show_a_seeded_service_and_travel()
    {
        using var web = new Browser();
        Assert.Contains("Home plumbing repair", web.Text("/Home/_view_services_detail?serviceId=1"));
        Assert.Contains("Goa beach holiday", web.Text("/Home/_view_travels_detail?serviceId=3"));
        web.Text("/Home/_view_product_detail?serviceId=1");
    }

    [Fact]
    public void Search_finds_offers_by_key_and_the_option_list_narrows_them()
    {
        using var web = new Browser();
        string found = web.Text("/Home/Request_search?optionKey=Goa");
        Assert.Contains("Goa beach holiday", found);
        Assert.DoesNotContain("Swiss", found);
        // With one offer per page, page 2 of the unfiltered search shows the wedding offer.
        Assert.Contains("Wedding photography", web.Text("/Home/Request_search?pageSize=1&page=2"));
        web.Text("/Home/Request_search?optionKey=India");
        // Dates are given as day/month/year. One date range with three adults and a child keeps
        // the Goa offer and drops plumbing. Another range, narrowed to state 1, keeps plumbing and
        // drops the wedding offer.
        found = web.Text("/Home/_RequestOptionList?fromDate=01/12/2025&toDate=31/12/2025&adult=3&children=1");
        Assert.Contains("Goa", found);
        Assert.DoesNotContain("plumbing", found);
        found = web.Text("/Home/_RequestOptionList?fromDate=01/06/2026&toDate=30/06/2026&Mem_StateID=1");
        Assert.Contains("plumbing", found);
        Assert.DoesNotContain("Wedding", found);
    }

    [Fact]
    public void A_request_gets_the_next_number_and_the_provider_gets_0_for_his_own_service()
    {
        using var m = Member.LoggedIn();
        // Opening the form records a visitor row for offer 2.
        Assert.Contains("sumbitRequest", m.Web.Text("/Home/request_form?optionId=2&catId=2"));
        Assert.Equal("2", Row("RequestVisitorModel", "Mem_ID", m.Id.ToString()).GetProperty("Request_Details_ID").ToString());
        var a = Submit(m);
        var b = Submit(m);
        // No[6..] skips RN and the four yyMM digits, leaving the six-digit counter. For example, a
        // first counter of 000041 means the next must be 000042.
        Assert.Equal(int.Parse(a.No[6..]) + 1, int.Parse(b.No[6..]));
        using var p = new Browser();
        // A provider who logs in and requests his own offer 2 gets "0".
        Assert.Equal("/dashboard/", p.LogIn("provider2@chatsystem.local", "provider2"));
        Assert.Equal("0", p.PostText("/Home/sumbitRequest", ("reqDetailId", "2")));
    }

    [Fact]
    public void Registering_or_logging_in_with_a_request_id_submits_the_request()
    {
        using var web = new Browser();
        string email = "r" + Guid.NewGuid().ToString("N")[..10] + "@example.com";
        // Registering through the request link submits request 4 for the new member.
        web.Register("/Account/registration?requestId=4", ("Mem_Name", "R"), ("Email", email), ("Password", "secret1"), ("ConfirmPassword", "secret1"));
        string id = Row("UserProfileModel", "Email", email).GetProperty("Mem_ID").ToString();
        Assert.Equal("4", Row("RequestDetailHistoryModel", "Mem_ID", id).GetProperty("Request_Details_ID").ToString());
        using var m = Member.LoggedIn();
        // Posting a member id from an anonymous browser submits nothing for that member; logging
        // in through the request link does.
        new Browser().Post("/Home/sumbitRequestOnLoginReg", ("reqDetailId", "1"), ("MemId", m.Id.ToString()));
        Assert.Empty(MemberTests.Rows("RequestDetailHistoryModel", r => r.GetProperty("Mem_ID").GetInt32() == m.Id));
        Assert.Equal("/dashboard/", new Browser().LogIn(m.Email, Member.Password, "/Account/Index?requestId=4"));
        Assert.Equal("4", Row("RequestDetailHistoryModel", "Mem_ID", m.Id.ToString()).GetProperty("Request_Details_ID").ToString());
    }

    [Fact]
    public void Like_toggles_and_rating_answers_and_keeps_the_average()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        string id = Submit(a).Id;
        string Like(Member m) => m.Web.PostText("/Home/likeCount", ("Request_History_ID", id));
        string Rate(Member m, string p) => m.Web.PostText("/Home/RatingCount", ("Request_History_ID", id), ("ratingPoint", p));
        // Likes toggle per member: a gives 1, b gives 2, a again gives 1, and a once more gives 2.
        Assert.Equal(new[] { "1", "2", "1", "2" }, new[] { Like(a), Like(b), Like(a), Like(a) });
        // Each member counts once, a later rating replacing the earlier: 5; then (5+2)/2 = 3.5;
        // then a re-rates 3, so (3+2)/2 = 2.5. The 2.5 is also stored on the request row.
        Assert.Equal(new[] { "5", "3.5", "2.5" }, new[] { Rate(a, "5"), Rate(b, "2"), Rate(a, "3") });
        Assert.Equal(2.5, Row("RequestDetailHistoryModel", "Request_History_ID", id).GetProperty("Rating").GetDouble());
    }

    [Fact]
    public void The_status_page_shows_the_request_records_the_visit_and_reads_the_notification()
    {
        using var m = Member.LoggedIn();
        var r = Submit(m);
        // Submitting creates a notification, and the status page takes its log id. Opening the
        // page sets that log's status to 2 and records a visit to offer 2.
        string log = Row("NotificationsModel", "Request_History_ID", r.Id).GetProperty("Request_History_Log_ID").ToString();
        Assert.Contains(r.No + ": Wedding photography", m.Web.Text($"/Home/request_status?req_id={r.Id}&logId={log}"));
        Assert.Equal(2, Row("NotificationsModel", "Request_History_Log_ID", log).GetProperty("Request_History_Log_Status").GetInt32());
        Assert.Equal("2", Row("RequestVisitorModel", "Mem_ID", m.Id.ToString()).GetProperty("Request_Details_ID").ToString());
    }

    [Fact]
    public void Comments_of_members_and_visitors_are_listed_newest_first()
    {
        using var m = Member.LoggedIn();
        string id = Submit(m).Id;
        m.Web.PostText("/Home/_request_comments", ("reqHId", id), ("comment", "From member"));
        new Browser().PostText("/Home/_request_comments", ("reqHId", id), ("comment", "From visitor"));
        // Newest first: the visitor's comment, shown as Unknow User, comes before the member's,
        // which is shown with the name and Tester.
        Assert.Matches("Unknow User</b>[^<]*From visitor[\\s\\S]*" + m.Name + " Tester</b>[^<]*From member", new Browser().Text("/Home/_request_comments?req_id=" + id));
    }

    [Fact]
    public void Photos_are_uploaded_taken_listed_and_removed()
    {
        using var m = Member.LoggedIn();
        string id = Submit(m).Id;
        // The upload reply is the stored path under the site root; the click image then adds a
        // second photo.
        string path = Upload(m.Web, "/Utility/Request_photos_upload.ashx?reqId=" + id, "a.png", Convert.FromBase64String(Png));
        Assert.True(File.Exists(Site.Root + path), path);
        Assert.Equal("1", m.Web.PostText("/Home/saveReqClickImg", ("imgSrc", "data:image/png;base64," + Png), ("reqId", id)));
        Assert.Equal(2, Regex.Matches(m.Web.Text("/Home/_request_photos?req_id=" + id), "<img src=\"/Content/images/request_photos/").Count);
        string photo = Row("RequestPhotoModel", "Photo_Name", Path.GetFileName(path)).GetProperty("Req_Photo_ID").ToString();
        // A different member's remove is refused. The owner's remove deletes the file and drops it
        // from the list.
        using (var other = Member.LoggedIn())
            Assert.NotEqual("1", other.Web.PostText("/Home/removeReqPhotosById", ("photoId", photo), ("fileName", "/x.png")));
        Assert.Equal("1", m.Web.PostText("/Home/removeReqPhotosById", ("photoId", photo), ("fileName", path)));
        Assert.False(File.Exists(Site.Root + path));
        Assert.DoesNotContain(path, m.Web.Text("/Home/_request_photos?req_id=" + id));
    }

    [Fact]
    public void Documents_are_uploaded_for_a_friend_searched_read_shared_and_removed()
    {
        using var a = Member.LoggedIn();
        using var b = Member.LoggedIn();
        // An .exe is refused with 0.
        Assert.Equal("0", Upload(a.Web, "/Utility/Request_doc_upload.ashx?title=Bad&frndId=0", "x.exe", new byte[1]));
        // b uploads for friend a. The document then shows in a's list for a lowercase keyword with
        // type 2, but not with type 1. It counts as one new until a reads it.
        string path = Upload(b.Web, $"/Utility/Request_doc_upload.ashx?title=Plan1&frndId={a.Id}", "p.pdf", new byte[1]);
        Assert.True(File.Exists(Site.Root + path), path);
        Assert.Contains("Plan1", a.Web.Text("/Home/_user_documents?keyword=plan&Doctype=2"));
        Assert.DoesNotContain("Plan1", a.Web.Text("/Home/_user_documents?Doctype=1"));
        string doc = Row("RequestDocumentModel", "Doc_Name", Path.GetFileName(path)).GetProperty("Req_Doc_ID").ToString();
        Assert.Contains("(1 new)", a.Web.Text("/User/Index"));
        Assert.Equal("1", a.Web.PostText("/Home/readDocById", ("docId", doc)));
        Assert.Contains("(0 new)", a.Web.Text("/User/Index"));
        // b does not see the document until a shares it with b; removing it hides it from a.
        Assert.DoesNotContain("Plan1", b.Web.Text("/Home/_user_documents"));
        Assert.Equal("1", a.Web.PostText("/Home/shareDocWithFriends", ("sharewith", b.Id.ToString()), ("docId", doc)));
        Assert.Contains("Plan1", b.Web.Text("/Home/_user_documents"));
        Assert.Equal("1", a.Web.PostText("/Home/removeReqDocById", ("docId", doc), ("filePath", path)));
        Assert.DoesNotContain("Plan1", a.Web.Text("/Home/_user_documents"));
    }

    [Fact]
    public void Movies_of_the_listed_types_are_uploaded_listed_and_removed()
    {
        using var m = Member.LoggedIn();
        string id = Submit(m).Id, url = $"/Utility/Request_movie_upload.ashx?reqId={id}&movieTitle=Day%20one";
        // A file type not on the list gets a message naming the allowed formats. An .mp4 is stored
        // under Content/videos/request_videos and its title is listed.
        Assert.StartsWith("Please follow only these format", Upload(m.Web, url, "x.exe", new byte[1]));
        Assert.Equal("1", Upload(m.Web, url, "a.mp4", new byte[1]));
        Assert.Contains("Day one", m.Web.Text("/Home/_request_movies?req_id=" + id));
        var movie = Row("RequestMovieModel", "Request_History_ID", id);
        string path = "/Content/videos/request_videos/" + movie.GetProperty("Movie_Name").GetString();
        Assert.True(File.Exists(Site.Root + path));
        // Another member's remove is refused. The owner's remove deletes the file and drops the
        // movie from the listing.
        using (var other = Member.LoggedIn())
            Assert.NotEqual("1", other.Web.PostText("/Home/removeReqMovieById", ("movieId", movie.GetProperty("Req_Movie_ID").ToString()), ("fileName", "/x.mp4")));
        Assert.Equal("1", m.Web.PostText("/Home/removeReqMovieById", ("movieId", movie.GetProperty("Req_Movie_ID").ToString()), ("fileName", path)));
        Assert.False(File.Exists(Site.Root + path));
        Assert.DoesNotContain("Day one", m.Web.Text("/Home/_request_movies?req_id=" + id));
    }
}
