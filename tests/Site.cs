/*
 * Test harness that starts the site through scripts/site.sh once for a whole test collection,
 * waits until it answers, and stops it when the collection ends. Browser wraps an HttpClient with
 * its own cookie jar and no redirect following, and can replay a rendered form as the page script
 * posts it. Member builds on Browser to register, follow the mailed confirmation link and log in.
 * HubClient drives the /signalr endpoints through a Browser, so hub calls carry that member's
 * cookies, and it queues polled messages until a test asks for them by method name.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace ChatSystem.Tests;

/// <summary>Starts the site once (scripts/site.sh) for all tests and stops it at the end.</summary>
public sealed class Site : IDisposable
{
    /// <summary>
    /// With the test output at tests/bin/&lt;config&gt;/&lt;framework&gt;/, going up four levels
    /// reaches the folder that holds tests/ and scripts/, which Script uses as its working
    /// directory.
    /// </summary>
    public static readonly string Top = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    public static readonly string Root = Path.Combine(Top, "src/ChatSystem");
    /// <summary>
    /// The same port is handed to the script in Script, so the started site and Address agree.
    /// </summary>
    public static readonly string Port = Environment.GetEnvironmentVariable("CHATSYSTEM_PORT") ?? "8090";
    public static readonly Uri Address = new Uri("http://127.0.0.1:" + Port + "/");

    /// <summary>
    /// Runs once per collection, before any test, because SiteCollection registers this class as a
    /// collection fixture.
    /// </summary>
    public Site()
    {
        Script("start");
        using var web = new Browser();
        // Polls up to 120 times, one second apart, so a site gets about two minutes to come up.
        for (int i = 0; i < 120; i++)
        {
            // A refused connection raises HttpRequestException and a non-200 answer just loops
            // again. Because redirects are not followed, a 302 does not count as started.
            try { if (web.Get("/Home/Index").StatusCode == HttpStatusCode.OK) return; } catch (HttpRequestException) { }
            Thread.Sleep(1000);
        }
        throw new Exception("the site did not start: see .run/fastcgi.log");
    }

    /// <summary>
    /// xUnit disposes the collection fixture after the last test in the collection, so the site
    /// stops once.
    /// </summary>
    public void Dispose() => Script("stop");

    /// <summary>
    /// Runs the script synchronously and waits for it. Any non-zero exit code becomes an exception,
    /// so a failed start never reaches the polling loop.
    /// </summary>
    static void Script(string verb)
    {
        var start = new ProcessStartInfo("bash", $"scripts/site.sh {verb}") { WorkingDirectory = Top };
        start.Environment["CHATSYSTEM_PORT"] = Port;
        using var p = Process.Start(start);
        p.WaitForExit();
        if (p.ExitCode != 0) throw new Exception($"scripts/site.sh {verb} failed");
    }

    /// <summary>The newest mail sent to the address.</summary>
    public static string MailTo(string email) =>
        new DirectoryInfo(Path.Combine(Root, "App_Data/mail")).GetFiles("*.eml").OrderByDescending(f => f.LastWriteTimeUtc)
            .Select(f => File.ReadAllText(f.FullName)).First(text => text.Contains(email));

    /// <summary>A stored row of the EF stand-in's data (App_Data/db/Type.json) that matches.</summary>
    public static JsonElement Row(string type, Func<JsonElement, bool> match) =>
        JsonDocument.Parse(File.ReadAllText(Path.Combine(Root, "App_Data/db", type + ".json"))).RootElement.EnumerateArray().First(match);
}

/// <summary>
/// Every test class marked [Collection("site")] shares the one Site instance, and xUnit runs tests
/// within a collection one at a time rather than in parallel.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }

/// <summary>A browser: its own cookies, no automatic redirects.</summary>
public sealed class Browser : IDisposable
{
    /// <summary>
    /// Each Browser owns its client and cookie container, so two Browsers are two separate
    /// sessions.
    /// </summary>
    readonly HttpClient http;

    public Browser()
    {
        // With redirects off, a redirecting action returns its 3xx and Location header, which
        // tests read directly.
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = Site.Address };
    }

    public HttpResponseMessage Get(string url) => http.GetAsync(url).Result;

    /// <summary>
    /// Fails the test on any non-2xx answer, including redirects, and puts the status code and body
    /// in the message.
    /// </summary>
    public string Text(string url)
    {
        var r = Get(url);
        Assert.True(r.IsSuccessStatusCode, url + " answered " + (int)r.StatusCode + ": " + r.Content.ReadAsStringAsync().Result);
        return r.Content.ReadAsStringAsync().Result;
    }

    public HttpResponseMessage Post(string url, params (string, string)[] form) =>
        http.PostAsync(url, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))).Result;

    public HttpResponseMessage Post(string url, HttpContent content) => http.PostAsync(url, content).Result;

    /// <summary>
    /// Reads the body whatever the status code is.
    /// </summary>
    public string PostText(string url, params (string, string)[] form) => Post(url, form).Content.ReadAsStringAsync().Result;

    /// <summary>Posts the form of <paramref name="page"/> that goes to <paramref name="action"/> as Scripts/site.js's postForm does:
    /// every field the page renders (hidden ones included, a select at its first option), with the typed values over them.</summary>
    public string Submit(string page, string action, params (string, string)[] typed)
    {
        // Takes the first form whose action attribute starts with the given path, up to its
        // nearest closing tag. If no form matches, there are no fields, so any typed name then
        // fails the assertion below.
        string form = Regex.Match(Text(page), "<form action=\"" + action + "\"[\\s\\S]*?</form>").Value;
        // Each input tag contributes its name and value attribute. Each select followed by a bare
        // <option> contributes the text after that tag, e.g. <select name="s"><option>A gives
        // ("s", "A").
        var fields = Regex.Matches(form, "<input[^>]*>|<select[^>]*>\\s*<option>[^<]*").Select(t => t.Value)
            .Select(t => (Attr(t, "name"), t.StartsWith("<select") ? t[(t.LastIndexOf('>') + 1)..] : Attr(t, "value"))).ToList();
        foreach (var (name, value) in typed)
        {
            // Replaces the first field with that name in place, so field order stays as rendered.
            int i = fields.FindIndex(f => f.Item1 == name);
            Assert.True(i >= 0, page + " has no field " + name + " in its form to " + action);
            fields[i] = (name, value);
        }
        // Every field goes as a multipart part with a UTF-8 byte body, sent through Ajax so the
        // request carries X-Requested-With.
        var body = new MultipartFormDataContent();
        foreach (var (name, value) in fields) body.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(value)), name);
        return Ajax(HttpMethod.Post, action, body).Content.ReadAsStringAsync().Result;
    }

    /// <summary>A call as the page scripts make it (X-Requested-With: XMLHttpRequest).</summary>
    public HttpResponseMessage Ajax(HttpMethod method, string url, HttpContent content = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = content };
        request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        return http.SendAsync(request).Result;
    }

    /// <summary>
    /// Only double-quoted attributes preceded by a space are found, and a missing attribute yields
    /// an empty string. For example, tag &lt;input value="a&amp;amp;b"&gt; with name "value" gives
    /// "a&amp;b".
    /// </summary>
    static string Attr(string tag, string name) => WebUtility.HtmlDecode(Regex.Match(tag, " " + name + "=\"([^\"]*)\"").Groups[1].Value);

    /// <summary>Registers from the registration page's form; answers what the site answers.</summary>
    public string Register(string page, params (string, string)[] typed) => Submit(page, "/Account/RegistrationSubmit", typed);

    /// <summary>Logs in from the login page's form; answers where to go, or "-1".</summary>
    public string LogIn(string email, string password, string page = "/Account/Index") =>
        Submit(page, "/Account/Login", ("Email", email), ("Password", password));

    public void Dispose() => http.Dispose();
}

/// <summary>A member who registered, confirmed the mail and logged in.</summary>
public sealed class Member : IDisposable
{
    /// <summary>
    /// Each member has its own Browser and therefore its own login session.
    /// </summary>
    public readonly Browser Web = new Browser();
    /// <summary>
    /// Ten hex characters of a new Guid make each member's name, and so its email, distinct between
    /// tests.
    /// </summary>
    public readonly string Name = "M" + Guid.NewGuid().ToString("N")[..10];
    public string Email => Name.ToLower() + "@example.com";
    public const string Password = "secret1";
    /// <summary>
    /// Set by Registered from the stored user row, not by the site's response.
    /// </summary>
    public int Id;

    /// <summary>
    /// A successful registration answers with script containing window.location. The member's Id is
    /// then read from the UserProfileModel row with this email.
    /// </summary>
    public static Member Registered()
    {
        var m = new Member();
        var r = m.Web.Register("/Account/registration", ("Mem_Name", m.Name), ("Mem_LName", "Tester"), ("Email", m.Email),
            ("Password", Password), ("ConfirmPassword", Password));
        Assert.Contains("window.location", r);
        m.Id = Site.Row("UserProfileModel", u => u.GetProperty("Email").GetString() == m.Email).GetProperty("Mem_ID").GetInt32();
        return m;
    }

    /// <summary>
    /// Pulls the confirmation path from the newest mail to this address, stopping at whitespace, a
    /// quote or '&lt;'.
    /// </summary>
    public string ConfirmLink() => Regex.Match(Site.MailTo(Email), "/Account/EmailConfirmation\\?mailid=[^\\s\"<]+").Value;

    /// <summary>
    /// The confirmation link must be followed before login. The test then expects login to answer
    /// "/dashboard/" rather than "-1".
    /// </summary>
    public static Member LoggedIn()
    {
        var m = Registered();
        m.Web.Get(m.ConfirmLink());
        Assert.Equal("/dashboard/", m.Web.LogIn(m.Email, Password));
        return m;
    }

    public void Dispose() => Web.Dispose();
}

/// <summary>A hub connection through /signalr, as Scripts/chathub.js makes it.</summary>
public sealed class HubClient
{
    readonly Browser web;
    /// <summary>
    /// Messages already fetched by a poll but not yet claimed by Received; messages for other
    /// methods wait here for later calls.
    /// </summary>
    readonly List<JsonElement> pending = new List<JsonElement>();
    public readonly string Id;

    public HubClient(Browser web, string hub = "ChatHub")
    {
        this.web = web;
        // The connect call goes through the member's Browser, so the hub connection is tied to
        // that session's cookies.
        Id = JsonDocument.Parse(web.PostText("/signalr/connect?hub=" + hub)).RootElement.GetProperty("connectionId").GetString();
    }

    public JsonElement Invoke(string method, params object[] args)
    {
        // The arguments are sent as one JSON array in the body, and the method's return value
        // comes back under "result".
        var r = web.Post($"/signalr/send?connectionId={Id}&hub=ChatHub&method={method}", new StringContent(JsonSerializer.Serialize(args)));
        Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
        return JsonDocument.Parse(r.Content.ReadAsStringAsync().Result).RootElement.GetProperty("result");
    }

    /// <summary>The arguments of the first call of <paramref name="method"/> the hub made to this connection, waiting up to 10 s.</summary>
    public JsonElement Received(string method)
    {
        // Checks the queue before each poll and polls at most five times.
        for (int i = 0; i < 5; i++)
        {
            var m = pending.FirstOrDefault(p => p.GetProperty("method").GetString() == method);
            // FirstOrDefault on JsonElement yields a default element whose kind is Undefined,
            // which is how "not yet received" is detected.
            if (m.ValueKind != JsonValueKind.Undefined)
            {
                // Removing the claimed message means a second call for the same method gets the
                // next one.
                pending.Remove(m);
                return m.GetProperty("args");
            }
            pending.AddRange(JsonDocument.Parse(web.Text("/signalr/poll?connectionId=" + Id)).RootElement.GetProperty("messages").EnumerateArray());
        }
        throw new Exception(method + " was not received");
    }

    public void Disconnect() => web.Post("/signalr/disconnect?connectionId=" + Id);
}
