using Xunit;
using static ChatSystem.Tests.RequestTests;

namespace ChatSystem.Tests;

/// <summary>
/// Runs in the shared "site" collection, one test at a time, against the same data files.
/// </summary>
[Collection("site")]
public class MyRequestsTests
{
    [Fact]
    public void My_requests_are_listed_by_page_and_keyword()
    {
        using var m = Member.LoggedIn();
        var first = Submit(m);
        // Offer 1 is the one the "plumbing" keyword below matches; the default offer is not.
        var second = Submit(m, 1);
        // With one row per page, page 2 holds the first request, so the list is newest first. "2
        // found" counts all matches, not just the page.
        string page = m.Web.Text("/User/Index?pageSize=1&page=2");
        Assert.Contains(first.No, page);
        Assert.DoesNotContain(second.No, page);
        Assert.Contains("2 found", page);
        page = m.Web.Text("/User/Index?requestKey=plumbing");
        Assert.Contains(second.No, page);
        Assert.DoesNotContain(first.No, page);
    }

    [Fact]
    public void A_cancelled_request_leaves_the_open_list_for_status_5()
    {
        using var m = Member.LoggedIn();
        var r = Submit(m);
        Submit(m);
        // The total still reads 2 when only one row fits on the page.
        Assert.Contains("2 found", m.Web.Text("/User/request_status?status=1&pageSize=1"));
        Assert.Contains(r.No, m.Web.Text("/User/request_status?status=1"));
        // "1" means cancelled. Status 5 is the list where cancelled requests appear.
        Assert.Equal("1", m.Web.PostText("/User/cancel_request", ("Request_History_ID", r.Id)));
        Assert.DoesNotContain(r.No, m.Web.Text("/User/Index"));
        Assert.DoesNotContain(r.No, m.Web.Text("/User/request_status?status=1"));
        Assert.Contains(r.No, m.Web.Text("/User/request_status?status=5"));
    }

    [Fact]
    public void Achievements_list_no_open_or_cancelled_request()
    {
        using var m = Member.LoggedIn();
        Submit(m);
        m.Web.Post("/User/cancel_request", ("Request_History_ID", Submit(m).Id));
        // Neither an open request nor a cancelled one counts as an achievement.
        Assert.Contains("0 found", m.Web.Text("/User/achivements"));
    }

    [Fact]
    public void Sharing_only_with_me_hides_the_request_from_visitors()
    {
        using var m = Member.LoggedIn();
        var r = Submit(m);
        // Share value 3 limits the request to its owner. Anonymous browsers then find nothing,
        // while the owner still can.
        Assert.Equal("0", m.Web.PostText("/User/share_request", ("shareId", "3"), ("Request_History_ID", r.Id)));
        Assert.Equal(3, Row("RequestDetailHistoryModel", "Request_History_ID", r.Id).GetProperty("Request_Share_ID").GetInt32());
        Assert.Contains("0 found", new Browser().Text("/Home/Home?requestKey=" + r.No));
        Assert.Contains("Request not found", new Browser().Text("/Home/request_status?req_id=" + r.Id));
        Assert.Contains(r.No, m.Web.Text("/Home/request_status?req_id=" + r.Id));
    }

    [Fact]
    public void Notifications_are_listed_by_page_and_the_unread_ones_counted()
    {
        using var m = Member.LoggedIn();
        // A new member starts with no unread notifications. Submitting and cancelling adds one
        // each.
        Assert.Equal("0", m.Web.Text("/User/getNotificationCount"));
        var r = Submit(m);
        m.Web.Post("/User/cancel_request", ("Request_History_ID", r.Id));
        Assert.Equal("2", m.Web.Text("/User/getNotificationCount"));
        // The newest notification, the cancellation, comes first, so the submission moves to page
        // 2.
        string page = m.Web.Text("/User/notifications?pageSize=1");
        Assert.Contains(r.No + " has been cancelled", page);
        Assert.DoesNotContain("submitted", page);
        Assert.Contains("2 found", page);
        Assert.Contains(r.No + " for Wedding photography has been submitted", m.Web.Text("/User/notifications?pageSize=1&page=2"));
        string log = Row("NotificationsModel", "Request_History_ID", r.Id).GetProperty("Request_History_Log_ID").ToString();
        // Opening the status page with a notification's logId marks that notification read, so the
        // count drops to 1.
        m.Web.Text($"/Home/request_status?req_id={r.Id}&logId={log}");
        Assert.Equal("1", m.Web.Text("/User/getNotificationCount"));
    }
}
