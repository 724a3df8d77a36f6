/*
 * Tests the JSON endpoint /AjaxServer/GetData and the screens that call it, using the one server
 * shared by the "Server" collection, so rows written by other tests are present too. Ask
 * serializes a request of msgClass, msgType and name/value pairs, posts it through a Browser and
 * parses the reply. Items flattens the reply's msgData back into name/value tuples. Tests seed
 * rows straight into the database with server.Sql and use unique codes or random ids so their
 * checks only match their own rows.
 */
using System.Text.Json;
using Xunit;

namespace MzServiceTicker.Tests;

/// <summary>
/// Joins the ServerFixture collection, so all classes marked "Server" share one server and xUnit
/// does not run them in parallel.
/// </summary>
[Collection("Server")]
public class AjaxTests : ServerTest
{
    public AjaxTests(ServerFixture server) : base(server) { }

    /// <summary>
    /// With no data, msgData serializes as an empty array. The reply passes through Browser.Follow,
    /// which requires HTTP 200 and HTML-decodes the text before it is parsed here.
    /// </summary>
    private static JsonElement Ask(Browser browser, string msgClass, string msgType, params (string Name, string Value)[] data) =>
        JsonDocument.Parse(browser.PostJson("/AjaxServer/GetData", JsonSerializer.Serialize(new
        {
            msgClass,
            msgType,
            msgData = data.Select(d => new { name = d.Name, value = d.Value })
        }))).RootElement;

    /// <summary>
    /// Keeps the server's order of items; GetProperty throws if an item lacks name or value.
    /// </summary>
    private static List<(string Name, string Value)> Items(JsonElement answer) =>
        answer.GetProperty("msgData").EnumerateArray().Select(i => (i.GetProperty("name").GetString(), i.GetProperty("value").GetString())).ToList();

    [Fact]
    public void SelectListsAnswerTheContractsAndTicketsOfTheSignedInEnterprise()
    {
        // mine goes to enterprise 1, the admin's enterprise, and other to enterprise 99999, so the
        // lists must answer only the first.
        string mine = Unique("C"), other = Unique("C");
        // Each INSERT is followed by its own last_insert_rowid, so sqlite3 prints two ids on two
        // lines: mine's first, other's second.
        string ids = server.Sql("INSERT INTO Contract (Name, Description, Code, EnterpriseId, CreatedBy, CreateDateTime) VALUES "
            + $"('{mine}', 'd', '{mine}', 1, 'admin', '2024-01-01 00:00:00'); SELECT last_insert_rowid();"
            + $"INSERT INTO Contract (Name, Description, Code, EnterpriseId, CreatedBy, CreateDateTime) VALUES ('{other}', 'd', '{other}', 99999, 'admin', '2024-01-01 00:00:00'); SELECT last_insert_rowid();");
        string[] contractIds = ids.Split('\n');
        // last_insert_rowid gives the id of the last row in the VALUES list, so mine's ticket is
        // placed second to make ticketId its id.
        string ticketId = server.Sql("INSERT INTO Ticket (Code, Priority, Status, UserId, ContractId, EnterpriseId, TicketOpenDateTime) VALUES "
            + $"('T{other}', 1, 0, 1, {contractIds[1]}, 99999, '2024-01-01 00:00:00'), ('T{mine}', 1, 0, 1, {contractIds[0]}, 1, '2024-01-01 00:00:00'); SELECT last_insert_rowid();");
        var browser = SignedIn();

        JsonElement contracts = Ask(browser, "SelectList", "Contract");
        Assert.Equal("OK", contracts.GetProperty("msgStatus").GetString());
        // A select-list item carries the contract's Name as name and its id as value.
        Assert.Contains((mine, contractIds[0]), Items(contracts));
        Assert.DoesNotContain(Items(contracts), i => i.Name == other);

        JsonElement tickets = Ask(browser, "SelectList", "Ticket");
        Assert.Equal("OK", tickets.GetProperty("msgStatus").GetString());
        // Ticket items carry the ticket Code as name.
        Assert.Contains(("T" + mine, ticketId), Items(tickets));
        Assert.DoesNotContain(Items(tickets), i => i.Name == "T" + other);
    }

    [Fact]
    public void TranslatedMessageFollowsTheApplicationLanguage()
    {
        var browser = SignedIn();
        // The default language is pt-BR, so Form.Save reads "Salvar".
        Assert.Contains(("Message", "Salvar"), Items(Ask(browser, "InternationalizationMessage", "Message", ("messageCode", "Form.Save"))));
        // The language is shared by the whole server, so finally puts pt-BR back for later tests
        // that expect Portuguese text, even if an assert fails.
        try
        {
            browser.Get("/AppHome/ChangeLanguage?languageCode=es-AR");
            Assert.Contains(("Message", "Guardar"), Items(Ask(browser, "InternationalizationMessage", "Message", ("messageCode", "Form.Save"))));
        }
        finally
        {
            browser.Get("/AppHome/ChangeLanguage?languageCode=pt-BR");
        }
    }

    /// <summary>
    /// parameters is a ';'-separated list of the names sent; the expected message names the first
    /// one still missing. For example, "startDateTime;endDateTime" sends two names, and the answer
    /// asks for rfidTagSerial.
    /// </summary>
    [Theory]
    [InlineData("SelectList", "Foo", "", "SelectList type Foo not found.")]
    [InlineData("InternationalizationMessage", "Message", "", "Parameter messageCode not found in message.")]
    [InlineData("Report", "TrackPerTrackedAsset", "startDateTime", "Parameter endDateTime not found in message.")]
    [InlineData("Report", "TrackPerRfidTag", "startDateTime;endDateTime", "Parameter rfidTagSerial not found in message.")]
    [InlineData("Report", "Foo", "", "Report type Foo not found.")]
    public void UnknownTypesAndMissingParametersAnswerNok(string msgClass, string msgType, string parameters, string message)
    {
        // RemoveEmptyEntries turns "" into no pairs; every name sent gets the same datetime value.
        var data = parameters.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => (p, "2024-01-01 00:00:00")).ToArray();
        JsonElement answer = Ask(SignedIn(), msgClass, msgType, data);
        Assert.Equal("NOK", answer.GetProperty("msgStatus").GetString());
        Assert.Equal(message, answer.GetProperty("msgStatusMessage").GetString());
    }

    [Fact]
    public void UnknownMsgClassAnswersTheEmptyMessageAndLogsAnError()
    {
        // A unique msgClass makes the Log query below match only this test's row.
        string msgClass = Unique("K");
        JsonElement answer = Ask(SignedIn(), msgClass, "X");
        Assert.Equal("", answer.GetProperty("msgClass").GetString());
        Assert.Equal("NOK", answer.GetProperty("msgStatus").GetString());
        Assert.Empty(Items(answer));
        // sqlite3 separates columns with '|', so this is one row with LogType 0 and Username
        // admin.
        Assert.Equal("0|admin", server.Sql($"SELECT LogType, Username FROM Log WHERE Message = 'Invalid msgClass request received from AjaxServer: {msgClass}'"));
    }

    [Theory]
    [InlineData("TrackPerTrackedAsset", "trackedAssetId")]
    [InlineData("TrackPerRfidCollPoint", "rfidCollPointId")]
    [InlineData("TrackPerRfidTag", "rfidTagSerial")]
    public void ReportsAnswerTheReadsOfTheirKeyInTheRangeOnly(string report, string keyName)
    {
        // Random.Next excludes its upper bound, so the ids fall between 100000 and 899999, kept
        // clear of seed rows; the third row uses asset + 1 and point + 1.
        int asset = Random.Shared.Next(100000, 900000), point = Random.Shared.Next(100000, 900000);
        string tag = Unique("TAG");
        // as a reader would: one read in the range, one after it, one of another tag/asset/point in the range
        server.Sql("INSERT INTO Track (TrackDateTime, RfidTagSerial, TrackedAssetId, RfidCollPointId) VALUES "
            + $"('2023-05-10 10:00:00', '{tag}', {asset}, {point}), ('2023-06-10 10:00:00', '{tag}', {asset}, {point}), "
            + $"('2023-05-11 10:00:00', '{tag}X', {asset + 1}, {point + 1})");
        // Picks the value of the row attribute that this report is keyed on.
        string key = keyName == "trackedAssetId" ? asset.ToString() : keyName == "rfidCollPointId" ? point.ToString() : tag;

        // The range covers May 2023, so of the three rows only the first matches both the key and
        // the range.
        var items = Items(Ask(SignedIn(), "Report", report,
            (keyName, key), ("startDateTime", "2023-05-01 00:00:00"), ("endDateTime", "2023-05-31 23:59:59")));
        // The first item is the title, which ends with the key asked for.
        Assert.Equal("title", items[0].Name);
        Assert.EndsWith(" " + key, items[0].Value);
        // Body cells come as "type;value" in column order: read time, tag, asset, point.
        Assert.Equal(new[] { "datetime;2023-05-10 10:00:00", "text;" + tag, "number;" + asset, "number;" + point },
            items.Where(i => i.Name == "tbody;td").Select(i => i.Value));
        // The footer counts the rows shown: one.
        Assert.Equal(new[] { "text;Total", "number;1" }, items.Where(i => i.Name == "tfoot;td").Select(i => i.Value));
    }

    [Fact]
    public void UsersDropDownAnswersThatEnterpriseUsersOnly()
    {
        string username = Unique("U");
        int enterprise = Random.Shared.Next(100000, 900000);
        // The user gets a random enterprise, so it is the only user there.
        server.Sql($"INSERT INTO User (Username, Password, EnterpriseId) VALUES ('{username}', 'x', {enterprise})");
        var browser = SignedIn();
        // The answer is checked as raw JSON text for "Text" fields, not parsed.
        string users = browser.Post("/DropDown/GetUsersByEnterprise?enterpriseId=" + enterprise);
        Assert.Contains("\"Text\":\"" + username + "\"", users);
        Assert.DoesNotContain("\"Text\":\"admin\"", users);
        string seedUsers = browser.Post("/DropDown/GetUsersByEnterprise?enterpriseId=1");
        Assert.Contains("\"Text\":\"admin\"", seedUsers);
        Assert.DoesNotContain(username, seedUsers);
    }

    [Fact]
    public void TrackPerAssetPageCarriesItsTitleTheFormAndTheScriptThatAsksTheReport()
    {
        // The breadcrumb regex allows any whitespace between the two spans.
        string page = SignedIn().Get("/UserTrackPerAssetTrackPerAsset");
        Assert.Matches(@"<span>Rastreamento ></span>\s*<span>Leituras por ativo ></span>", page);
        Assert.Contains("<h2 id=\"screen-title\">Leituras por ativo - Leituras RFID de um ativo rastreado</h2>", page);
        Assert.Contains("name=\"trackedAssetId\"", page);
        Assert.Contains("type=\"datetime-local\" id=\"startDateTime\" name=\"startDateTime\"", page);
        Assert.Contains("type=\"datetime-local\" id=\"endDateTime\" name=\"endDateTime\"", page);
        // The page's script posts to the same endpoint that Ask uses, with the report's msgType
        // and a JSON content type.
        Assert.Contains("fetch(\"/AjaxServer/GetData\"", page);
        Assert.Contains("msgType: \"TrackPerTrackedAsset\"", page);
        Assert.Contains("\"Content-Type\": \"application/json\"", page);
        Assert.Contains("<table id=\"report\">", page);
    }
}
