/*
 * Checks the three log screens and the licence list as admin: each log screen lists only its own
 * kind of entry, newest first, and the Details of a missing entry ends on /AppHome/DeletedData.
 * Entries come either from using the application (signing in, creating an enterprise, sending a
 * bad AjaxServer request) or from rows put straight into the Log and License tables.
 */
using Xunit;

namespace MzServiceTicker.Tests;

[Collection("Server")]
public class AdminLogTests : ServerTest
{
    public AdminLogTests(ServerFixture server) : base(server) { }

    /// <summary>Creates an enterprise on its admin screen, which writes an audit entry; returns its name.</summary>
    private static string CreateEnterprise(Browser browser)
    {
        string name = Unique("E");
        browser.Post("/AdminEnterprisesEnterprises/Create", ("Name", name), ("EIN", Unique("N")), ("Description", "logs"), ("Enabled", "true"));
        Assert.Equal("/AdminEnterprisesEnterprises", browser.Location);
        return name;
    }

    [Fact]
    public void LoginHistoryListsSignInsNotAuditEntriesAndDetailsShowsOne()
    {
        var browser = SignedIn();
        // The enterprise's audit entry must stay off the login history, while the admin's sign-in
        // is listed.
        string enterprise = CreateEnterprise(browser);
        string page = browser.Get("/AdminLogsLoginHistory/Index");
        Assert.Contains("<table id=\"list\">", page);
        Assert.Contains("<td>admin</td>", page);
        Assert.Contains("<td>Login de usuário: admin</td>", page);
        Assert.DoesNotContain(enterprise, page);

        int id = Browser.IdAfter(page, "Login de usuário: admin", "/AdminLogsLoginHistory/Details");
        string details = browser.Get("/AdminLogsLoginHistory/Details/" + id);
        Assert.Contains("<td id=\"log-message\">Login de usuário: admin</td>", details);
        Assert.Contains("<td id=\"log-type\">LOGIN</td>", details);
    }

    [Fact]
    public void AuditLogsListWhatTheAdminScreensWroteNotTheLogins()
    {
        var browser = SignedIn();
        string enterprise = CreateEnterprise(browser);
        string page = browser.Get("/AdminLogsAuditLogs/Index");
        Assert.Contains("<td>Empresa " + enterprise + " criada no sistema.</td>", page);
        Assert.DoesNotContain("Login de usuário", page);

        int id = Browser.IdAfter(page, enterprise, "/AdminLogsAuditLogs/Details");
        Assert.Contains("<td id=\"log-message\">Empresa " + enterprise + " criada no sistema.</td>", browser.Get("/AdminLogsAuditLogs/Details/" + id));
    }

    [Fact]
    public void SystemLogsListTheErrorsWrittenByTheApplication()
    {
        var browser = SignedIn();
        string msgClass = Unique("C");
        // An unknown msgClass is expected to make the application write an error entry that names
        // it, and this screen should list that entry.
        browser.PostJson("/AjaxServer/GetData", "{\"msgClass\":\"" + msgClass + "\",\"msgType\":\"X\",\"msgData\":[]}");
        string page = browser.Get("/AdminLogsSystemLogs/Index");
        Assert.Contains("<td>Invalid msgClass request received from AjaxServer: " + msgClass + "</td>", page);
        Assert.DoesNotContain("Login de usuário", page);

        int id = Browser.IdAfter(page, msgClass, "/AdminLogsSystemLogs/Details");
        Assert.Contains("<td id=\"log-type\">ERROR</td>", browser.Get("/AdminLogsSystemLogs/Details/" + id));
    }

    /// <summary>
    /// Each row pairs a screen with the LogType of the rows it inserts: 0 for system logs, 1 for
    /// audit logs, 2 for login history.
    /// </summary>
    [Theory]
    [InlineData("AdminLogsSystemLogs", 0)]
    [InlineData("AdminLogsAuditLogs", 1)]
    [InlineData("AdminLogsLoginHistory", 2)]
    public void EachLogScreenListsNewestFirst(string screen, int logType)
    {
        string older = Unique("old"), newer = Unique("new");
        // Both rows go in with one insert and the older one first, so finding the newer one listed
        // first shows sorting by date, not insertion order.
        server.Sql("INSERT INTO Log (DateTime, LogType, Severity, Source, Username, Message) VALUES "
            + $"('2001-01-01 10:00:00', {logType}, 0, 'test', 'reader', '{older}'), ('2002-01-01 10:00:00', {logType}, 0, 'test', 'reader', '{newer}')");
        string page = SignedIn().Get("/" + screen + "/Index");
        Assert.Contains("<td>2002-01-01 10:00:00</td>", page);
        // The >= 0 check is needed because a missing newer entry gives -1, which would pass the <
        // comparison.
        Assert.True(page.IndexOf(newer, StringComparison.Ordinal) >= 0
            && page.IndexOf(newer, StringComparison.Ordinal) < page.IndexOf(older, StringComparison.Ordinal), "newest first");
    }

    [Theory]
    [InlineData("AdminLogsSystemLogs")]
    [InlineData("AdminLogsAuditLogs")]
    [InlineData("AdminLogsLoginHistory")]
    public void DetailsOfAnEntryThatDoesNotExistGoesToDeletedData(string screen)
    {
        var browser = SignedIn();
        // No test here creates an entry with this id.
        string page = browser.Get("/" + screen + "/Details/987654321");
        Assert.Equal("/AppHome/DeletedData", browser.Location);
        Assert.Contains("O registro não existe mais.", page);
    }

    [Fact]
    public void LicencesRefusedByTheCheckerAreNotListedAndTheirDetailsGoToDeletedData()
    {
        // The table name is quoted, and the same call returns the new row's id through
        // last_insert_rowid.
        string id = server.Sql("INSERT INTO \"License\" (Code, CreatedBy, CreateDateTime) VALUES ('"
            + Unique("L") + "', 'admin', '2024-01-01 10:00:00'); SELECT last_insert_rowid();");
        var browser = SignedIn();
        // MzAlmChecker.GetLicenseInfo returns false for every code, so the inserted licence is
        // expected to be left off the list, and its Details to lead to DeletedData.
        string page = browser.Get("/AdminEnterprisesLicenses/Index");
        Assert.Contains("<table id=\"list\">", page);
        Assert.DoesNotContain("/AdminEnterprisesLicenses/Details/", page);

        Assert.Contains("O registro não existe mais.", browser.Get("/AdminEnterprisesLicenses/Details/" + id));
        Assert.Equal("/AppHome/DeletedData", browser.Location);
    }
}
