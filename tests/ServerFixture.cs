using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace MzServiceTicker.Tests;

/// <summary>
/// Starts the program as the README does (start.sh: nginx + fastcgi-mono-server4) on a fresh copy of the
/// built web root, so with a fresh database, on free loopback ports; stops the whole process tree after.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    public string BaseUrl { get; }
    public string WebRoot { get; }
    private readonly Process server;
    private readonly StringBuilder output = new StringBuilder();

    public ServerFixture()
    {
        // Walks up from the test binaries to the first folder holding start.sh; with none,
        // GetDirectoryName reaches null and Path.Combine throws.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root);
        // A new folder per fixture, so each run gets its own web root and database file.
        WebRoot = Path.Combine(Path.GetTempPath(), "mzserviceticker-test-" + Guid.NewGuid().ToString("N"));
        CopyWebRoot(Path.Combine(root, "src"), WebRoot);

        // Port 0 makes the OS choose a free loopback port; the listener is stopped at once so
        // start.sh can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = "http://127.0.0.1:" + port;

        // The script path and the web root are quoted for bash; start.sh gets the port and the web
        // root as its arguments.
        server = new Process { StartInfo = new ProcessStartInfo("bash", $"\"{Path.Combine(root, "start.sh")}\" {port} \"{WebRoot}\"")
            { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false } };
        // These handlers run on other threads, so appends to the shared builder are locked; the
        // text goes into the start-failure message.
        server.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        server.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        server.Start();
        // Reading both streams asynchronously keeps the child from blocking on a full pipe.
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();

        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        // Polls "/" every 500 ms until it answers 200, giving up after 120 s.
        for (var deadline = DateTime.Now.AddSeconds(120); ; Thread.Sleep(500))
        {
            try
            {
                if (http.GetAsync(BaseUrl + "/").Result.StatusCode == HttpStatusCode.OK) break;
            }
            catch (AggregateException) { }
            if (DateTime.Now > deadline || server.HasExited)
            {
                // A constructor that throws leaves no fixture to dispose, so the process tree and
                // the copy are cleaned up here.
                Dispose();
                throw new InvalidOperationException("The server did not start: " + output);
            }
        }
    }

    private static void CopyWebRoot(string from, string to)
    {
        Directory.CreateDirectory(to);
        // Existing .db files are not copied, so no data from earlier runs reaches the copy; obj
        // folders are skipped too.
        foreach (string file in Directory.GetFiles(from).Where(f => !f.EndsWith(".db")))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (string dir in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) != "obj"))
            CopyWebRoot(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    /// <summary>Runs SQL on the test's own database, as the RFID readers or a check would.</summary>
    public string Sql(string sql)
    {
        // The SQL goes as one argument, not through a shell; sqlite3 prints each row with "|"
        // between its columns.
        var sqlite = Process.Start(new ProcessStartInfo("sqlite3", new[] { Path.Combine(WebRoot, "App_Data", "MzServiceTicker.db"), sql })
            { RedirectStandardOutput = true, UseShellExecute = false });
        string result = sqlite.StandardOutput.ReadToEnd();
        sqlite.WaitForExit();
        // Trim drops the trailing newline, so a single value compares directly, e.g. "1".
        return result.Trim();
    }

    public void Dispose()
    {
        // Killing the whole tree also stops the processes start.sh launched, not only bash;
        // InvalidOperationException means there is no process left.
        try { server.Kill(entireProcessTree: true); server.WaitForExit(10000); } catch (InvalidOperationException) { }
        // A folder that cannot be deleted is left behind rather than failing the run.
        try { Directory.Delete(WebRoot, true); } catch (IOException) { }
    }
}

[CollectionDefinition("Server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }

/// <summary>Base of the test classes: the shared server, a signed-in browser, unique names.</summary>
public abstract class ServerTest
{
    protected readonly ServerFixture server;

    protected ServerTest(ServerFixture server) => this.server = server;

    protected Browser SignedIn()
    {
        var browser = new Browser(server);
        browser.SignIn();
        return browser;
    }

    /// <summary>
    /// Eight hex characters of a new GUID, e.g. Unique("T") is 9 characters long, within the 4 to
    /// 32 allowed for ticket codes.
    /// </summary>
    protected static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Creates an enabled user on the users admin screen, which lists it; returns its id.</summary>
    protected string NewUser(Browser admin, string username, string password, int enterprise = 1)
    {
        string page = admin.Post("/AdminUsersUsers/Create", ("EnterpriseId", enterprise.ToString()), ("Username", username),
            ("Name", "N" + username), ("Enabled", "true"), ("Password", password), ("PasswordConfirmation", password));
        // A successful create redirects to the list filtered by the user's enterprise.
        Assert.Equal("/AdminUsersUsers?idSelectedEnterprise=" + enterprise, admin.Location);
        Assert.Contains("<td>" + username + "</td>", page);
        return server.Sql($"SELECT Id FROM User WHERE Username = '{username}'");
    }
}

/// <summary>
/// A browser: keeps cookies, follows redirects by hand (so a test can see where it was sent),
/// and gives pages back with HTML entities decoded.
/// </summary>
public sealed class Browser
{
    private readonly ServerFixture server;
    private readonly HttpClient http;

    public Browser(ServerFixture server)
    {
        this.server = server;
        // The cookie container keeps the session between requests; automatic redirects are off so
        // Follow can record each hop.
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
            { BaseAddress = new Uri(server.BaseUrl), Timeout = TimeSpan.FromSeconds(90) };
    }

    /// <summary>The path of the last page reached after redirects.</summary>
    public string Location { get; private set; }

    public string Get(string url) => Follow(http.GetAsync(url).Result);

    public string Post(string url, params (string Name, string Value)[] fields) =>
        Follow(http.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)))).Result);

    public string PostJson(string url, string json) =>
        Follow(http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result);

    private string Follow(HttpResponseMessage response)
    {
        // With no redirect, Location is the requested path itself.
        Location = response.RequestMessage.RequestUri.PathAndQuery;
        // At most 10 hops; a longer chain ends on a 3xx and fails the OK check below.
        for (int i = 0; i < 10 && (int)response.StatusCode is >= 300 and < 400; i++)
        {
            // Absolute locations are cut to path and query so they go to the same BaseAddress;
            // relative ones are used as given.
            Location = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location.PathAndQuery : response.Headers.Location.OriginalString;
            // Redirects are always followed with GET, so a POST's form reaches only the first
            // request.
            response = http.GetAsync(Location).Result;
        }
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Decoding lets tests match accented text such as "usuários" as written.
        return WebUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
    }

    public string SignIn(string username = "admin", string password = "admin") =>
        Post("/Home/Index", ("username", username), ("password", password));

    /// <summary>The id in the first link to a controller's action on a page, after the given text.</summary>
    public static int IdAfter(string page, string text, string action)
    {
        // The search starts at the first occurrence of text; when text is absent, IndexOf gives -1
        // and Match throws.
        Match match = new Regex(Regex.Escape(action) + @"/(\d+)").Match(page, page.IndexOf(text, StringComparison.Ordinal));
        Assert.True(match.Success, action + " link after " + text);
        return int.Parse(match.Groups[1].Value);
    }
}
