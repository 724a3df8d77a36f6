/*
 * Tests the ticket screens under /AppHome. NewContract and NewTicket insert rows by SQL and return
 * their ids. Form builds a complete valid create/edit post that a test overrides field by field.
 * HasFields checks a page has inputs for a form's fields. Tickets reads ticket codes off the list,
 * and OutOfReach asserts a ticket can be neither seen nor changed. Tests cover creation,
 * validation messages, filters, access by contract and by enterprise, the details/edit/delete
 * cycle and changing one's own password.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MzServiceTicker.Tests;

[Collection("Server")]
public class TicketTests : ServerTest
{
    public TicketTests(ServerFixture server) : base(server) { }

    /// <summary>
    /// Days from today as yyyy-MM-dd; Day(-1) is yesterday.
    /// </summary>
    private static string Day(int days) => DateTime.Now.AddDays(days).ToString("yyyy-MM-dd");
    /// <summary>
    /// A filter window from 60 days back to tomorrow, wide enough for every ticket made here.
    /// </summary>
    private static string Wide => "filterStartDate=" + Day(-60) + "&filterEndDate=" + Day(1);

    /// <summary>
    /// Unique name and code avoid clashes on the shared database; sqlite3 prints the new id,
    /// returned as text.
    /// </summary>
    private string NewContract(string enterprise = "1") => server.Sql("INSERT INTO \"Contract\" (Name, Description, Code, EnterpriseId, CreatedBy, CreateDateTime) VALUES ('"
        + Unique("N") + "', 'd', '" + Unique("C") + "', " + enterprise + ", 'admin', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'); SELECT last_insert_rowid();");

    /// <summary>
    /// Only four columns are set, so the rest take the table's defaults; the ticket bypasses the
    /// screen and its checks.
    /// </summary>
    private string NewTicket(string contract, string user, string enterprise) => server.Sql("INSERT INTO Ticket (Code, UserId, ContractId, EnterpriseId) VALUES ('"
        + Unique("T") + "', " + user + ", " + contract + ", " + enterprise + "); SELECT last_insert_rowid();");

    /// <summary>The ticket's pages open as deleted data, and its edit and delete posts change nothing.</summary>
    private void OutOfReach(Browser browser, string id, string contract)
    {
        // The whole row as sqlite3 prints it, compared with the row after the posts at the end.
        string before = server.Sql("SELECT * FROM Ticket WHERE Id = " + id);
        foreach (string action in new[] { "Details", "Edit", "Delete" })
        {
            browser.Get("/AppHome/" + action + "/" + id);
            Assert.Equal("/AppHome/DeletedData", browser.Location);
        }
        // Uses a fresh code and a contract the browser may use, so any refusal comes from the
        // ticket being out of reach rather than from the form.
        browser.Post("/AppHome/Edit/" + id, Form(Unique("T"), contract, ("Id", id), ("TicketDescription", "tomado")));
        browser.Post("/AppHome/Delete/" + id, ("Id", id));
        Assert.Equal(before, server.Sql("SELECT * FROM Ticket WHERE Id = " + id));
    }

    private static (string, string)[] Form(string code, string contractId, params (string Name, string Value)[] changes)
    {
        // Dates use the yyyy-MM-ddTHH:mm form of datetime-local inputs; open is yesterday, due two
        // days ahead, service from today to tomorrow.
        var fields = new Dictionary<string, string>
        {
            ["Code"] = code, ["ContractId"] = contractId, ["UserId"] = "1", ["Priority"] = "1", ["Status"] = "0",
            ["CustomerBranch"] = "F01", ["CustomerBranchName"] = "Filial", ["TicketDescription"] = "descricao",
            ["TicketOpenDateTime"] = Day(-1) + "T10:30", ["TicketDueDateTime"] = Day(2) + "T10:30",
            ["ServiceStartDateTime"] = Day(0) + "T08:00", ["ServiceEndDateTime"] = Day(1) + "T18:00",
            ["TicketComments"] = "tc", ["ServiceComments"] = "sc",
        };
        // A change replaces a default of the same name or adds a new field such as Id.
        foreach (var change in changes) fields[change.Name] = change.Value;
        return fields.Select(f => (f.Key, f.Value)).ToArray();
    }

    /// <summary>
    /// Checks only that an input of each name exists, not its value.
    /// </summary>
    private static void HasFields(string page, (string Name, string)[] form) =>
        Assert.All(form, field => Assert.Contains("name=\"" + field.Name + "\"", page));

    /// <summary>
    /// Collects every cell whose text starts with T, which includes a branch set to a ticket code;
    /// tests only check containment.
    /// </summary>
    private static string Tickets(Browser browser, string query) =>
        string.Join(",", Regex.Matches(browser.Get("/AppHome/Index?" + query), @"<td>(T\w+)</td>").Select(m => m.Groups[1].Value));

    [Fact]
    public void CreatedTicketAppearsInTheList()
    {
        var browser = SignedIn();
        string code = Unique("T"), contract = NewContract();
        var form = Form(code, contract, ("Status", "1"), ("Priority", "2"));
        HasFields(browser.Get("/AppHome/Create"), form);
        browser.Post("/AppHome/Create", form);
        // A valid create redirects to the list.
        Assert.Equal("/AppHome", browser.Location);
        Assert.Contains(code, Tickets(browser, ""));
        // EnterpriseId 1 is not in the form; it comes from the signed-in admin.
        Assert.Equal("2|1|" + contract + "|1", server.Sql("SELECT Priority, Status, ContractId, EnterpriseId FROM Ticket WHERE Code = '" + code + "'"));
    }

    [Theory]
    [InlineData("Code", "dup", "Já existe um ticket com este código.")]
    [InlineData("Code", "T 123", "Código:não pode conter espaços.")]
    [InlineData("Code", "T12", "Código:no mínimo 4 caracteres.")]
    [InlineData("Code", "T12345678901234567890123456789012", "Código:no máximo 32 caracteres.")]
    [InlineData("UserId", "", "Usuário:escolha um item.")]
    [InlineData("ContractId", "", "Contrato:escolha um item.")]
    [InlineData("Priority", "3", "Prioridade:deve estar entre 0 e 2.")]
    [InlineData("CustomerBranch", "33", "Filial:no máximo 32 caracteres.")]
    [InlineData("TicketDescription", "257", "no máximo 256 caracteres.")]
    public void CreateRuleAnswersWithItsMessageAndKeepsTheForm(string field, string value, string message)
    {
        var browser = SignedIn();
        string contract = NewContract(), code = Unique("T");
        bool dup = value == "dup";
        // Creates the ticket whose code the second post then repeats.
        if (dup) browser.Post("/AppHome/Create", Form(code, contract));
        if (dup) value = code;
        else if (field != "Priority" && int.TryParse(value, out int length)) value = new string('x', length);
        // For Code cases the submitted value is also the code checked below.
        if (field == "Code") code = value;
        string page = browser.Post("/AppHome/Create", Form(code, contract, (field, value)));
        // On a rule failure, no redirect follows: the create page is answered again.
        Assert.Equal("/AppHome/Create", browser.Location);
        Assert.Contains(message + "</li>", page);
        // The form comes back with the code as typed.
        Assert.Contains("name=\"Code\" type=\"text\" value=\"" + code + "\"", page);
        // A duplicate leaves only the first ticket; every other case stores none.
        Assert.Equal(dup ? "1" : "0", server.Sql("SELECT COUNT(*) FROM Ticket WHERE Code = '" + code + "'"));
    }

    [Fact]
    public void FilterShowsOnlyMatchingTickets()
    {
        var browser = SignedIn();
        string a = NewContract(), b = NewContract(), user = NewUser(browser, Unique("u"), "senha123"), t1 = Unique("T"), t2 = Unique("T");
        browser.Post("/AppHome/Create", Form(t1, a));
        // t2 differs from t1 in every filtered attribute, and opened 20 days ago against t1's
        // yesterday.
        browser.Post("/AppHome/Create", Form(t2, b, ("UserId", user), ("Status", "2"), ("Priority", "2"), ("CustomerBranch", t2), ("TicketOpenDateTime", Day(-20) + "T09:00")));
        foreach (string filter in new[] { "filterContractId=" + b, "filterUserId=" + user, "filterStatusId=2", "filterCode=" + t2, "filterPriority=2", "filterCustomerBranch=" + t2 })
        {
            string list = Tickets(browser, Wide + "&" + filter);
            // Each filter alone, inside the wide window, must keep t2 and drop t1.
            Assert.True(list.Contains(t2) && !list.Contains(t1), filter + ": " + list);
        }
        // From two days ago to today, t1 (opened yesterday) is inside and t2 (20 days back) is
        // outside.
        string recent = Tickets(browser, "filterStartDate=" + Day(-2) + "&filterEndDate=" + Day(0));
        Assert.True(recent.Contains(t1) && !recent.Contains(t2), recent);
    }

    [Fact]
    public void UserWhoIsNotTicketAdminReachesOnlyTicketsOfTheirContracts()
    {
        var admin = SignedIn();
        string mine = NewContract(), other = NewContract(), t1 = Unique("T"), t2 = Unique("T");
        admin.Post("/AppHome/Create", Form(t1, mine));
        admin.Post("/AppHome/Create", Form(t2, other));
        // The new user starts with no contracts; the next post links it to mine only.
        string username = Unique("u"), userId = NewUser(admin, username, "senha123");
        admin.Post("/AdminUserContractsUserContracts/Create", ("UserId", userId), ("ContractId", mine), ("EnterpriseId", "1"));
        var browser = new Browser(server);
        browser.SignIn(username, "senha123");
        string list = Tickets(browser, Wide);
        Assert.True(list.Contains(t1) && !list.Contains(t2), list);
        OutOfReach(browser, server.Sql("SELECT Id FROM Ticket WHERE Code = '" + t2 + "'"), mine);
        // A contract not linked to the user is refused.
        Assert.Contains("<li>Contrato:escolha um item.</li>", browser.Post("/AppHome/Create", Form(Unique("T"), other, ("UserId", userId))));
        // The default UserId 1, the admin, is refused for this user, while the user's own id on
        // the next post is accepted.
        Assert.Contains("<li>Usuário:escolha um item.</li>", browser.Post("/AppHome/Create", Form(Unique("T"), mine)));
        browser.Post("/AppHome/Create", Form(Unique("T"), mine, ("UserId", userId)));
        Assert.Equal("/AppHome", browser.Location);
    }

    [Fact]
    public void TicketsOfAnotherEnterpriseAndItsUsersAndContractsAreOutOfReach()
    {
        var admin = SignedIn();
        // A second enterprise, so its contract, user and ticket must stay hidden from the admin of
        // enterprise 1.
        string enterprise = server.Sql("INSERT INTO Enterprise (EIN, Name, Enabled) VALUES ('" + Unique("E") + "', 'Outra', 1); SELECT last_insert_rowid();");
        string foreignContract = NewContract(enterprise), foreignUsername = Unique("u"), contract = NewContract(), code = Unique("T");
        string foreignUser = NewUser(admin, foreignUsername, "senha123", int.Parse(enterprise));
        OutOfReach(admin, NewTicket(foreignContract, foreignUser, enterprise), contract);
        Assert.Contains("<li>Contrato:escolha um item.</li>", admin.Post("/AppHome/Create", Form(code, foreignContract)));
        // The foreign contract's code is read so the pages below can be searched for it.
        string foreignCode = server.Sql("SELECT Code FROM Contract WHERE Id = " + foreignContract);
        admin.Post("/AppHome/Create", Form(code, contract));
        string id = server.Sql("SELECT Id FROM Ticket WHERE Code = '" + code + "'");
        // Both posts fail validation, a code with a space and priority 3, so each re-renders the
        // form with its drop-downs, which must list the admin but nothing of the other enterprise.
        foreach (string page in new[] { admin.Post("/AppHome/Create", Form("T 1", contract)), admin.Post("/AppHome/Edit/" + id, Form(code, contract, ("Id", id), ("Priority", "3"))) })
        {
            Assert.Contains(">admin</option>", page);
            Assert.DoesNotContain(foreignCode, page);
            Assert.DoesNotContain(foreignUsername, page);
        }
    }

    [Fact]
    public void DetailsEditDeleteThenTheIdGoesToDeletedData()
    {
        var browser = SignedIn();
        string code = Unique("T"), contract = NewContract();
        browser.Post("/AppHome/Create", Form(code, contract));
        // Takes the id from the first Details link after the code in the filtered list.
        int id = Browser.IdAfter(browser.Get("/AppHome/Index?filterCode=" + code), code, "Details");
        // (.|\n)* lets the match span lines between the description and the tracking line.
        Assert.Matches("<td>descricao</td>(.|\n)*<p id=\"tracking\">Criado por admin", browser.Get("/AppHome/Details/" + id));
        string edit = browser.Get("/AppHome/Edit/" + id);
        Assert.Contains("<b id=\"code\">" + code + "</b>", edit);
        Assert.Contains("<option selected=\"selected\" value=\"" + contract + "\">", edit);
        Assert.Contains("value=\"" + Day(-1) + "T10:30\"", edit);
        var form = Form(code, contract, ("Id", id.ToString()), ("CustomerBranch", "F99"), ("TicketDescription", "editado"));
        HasFields(edit, form);
        browser.Post("/AppHome/Edit/" + id, form);
        Assert.Contains("<td>editado</td>", browser.Get("/AppHome/Index?filterCode=" + code));
        // After the edit, the tracking line names both the creator and the editor.
        Assert.Matches("<p id=\"tracking\">Criado por admin .*Alterado por admin", browser.Get("/AppHome/Details/" + id));
        Assert.Matches("Confirma a exclusão\\?(.|\n)*name=\"Id\" type=\"hidden\" value=\"" + id + "\"", browser.Get("/AppHome/Delete/" + id));
        browser.Post("/AppHome/Delete/" + id, ("Id", id.ToString()));
        Assert.Equal("/AppHome", browser.Location);
        // The row is gone from the database, not just hidden.
        Assert.Equal("0", server.Sql("SELECT COUNT(*) FROM Ticket WHERE Id = " + id));
        foreach (string action in new[] { "Details", "Edit", "Delete" })
        {
            // A deleted id sends all three pages to DeletedData.
            Assert.Contains("O registro não existe mais.", browser.Get("/AppHome/" + action + "/" + id));
            Assert.Equal("/AppHome/DeletedData", browser.Location);
        }
    }

    [Fact]
    public void ChangeOwnPasswordRefusesShortOrUnconfirmedAndSignsInWithTheNewOnly()
    {
        var admin = SignedIn();
        string username = Unique("u"), userId = NewUser(admin, username, "antiga1"), other = Unique("u"), otherId = NewUser(admin, other, "outra1");
        var browser = new Browser(server);
        browser.SignIn(username, "antiga1");
        string page = browser.Get("/SystemToolsChangePassword");
        // The form carries the signed-in user's own id as a hidden field.
        Assert.Contains("name=\"Id\" type=\"hidden\" value=\"" + userId + "\"", page);
        HasFields(page, new[] { ("Password", ""), ("PasswordConfirmation", "") });
        // Posts the form with the user's own id unless another is given.
        string Change(string password, string confirmation, string id = null) =>
            browser.Post("/SystemToolsChangePassword", ("Id", id ?? userId), ("Password", password), ("PasswordConfirmation", confirmation));
        Assert.Contains("<li>Senha:no mínimo 4 caracteres.</li>", Change("abc", "abc"));
        Assert.Contains("<li>Senha:a senha e a confirmação não conferem.</li>", Change("nova1234", "nova9999"));
        // Posts a valid change carrying another user's id; it is accepted, yet the other user
        // still signs in with the old password below.
        Change("nova1234", "nova1234", otherId);
        Assert.StartsWith("/AppHome", browser.Location);
        var otherBrowser = new Browser(server);
        otherBrowser.SignIn(other, "outra1");
        Assert.StartsWith("/AppHome", otherBrowser.Location);
        browser.Get("/AppHome/Logout");
        // The old password now fails, so the change at the id-swapped post went to the signed-in
        // user.
        browser.SignIn(username, "antiga1");
        Assert.Equal("/Home/Index", browser.Location);
        browser.SignIn(username, "nova1234");
        Assert.StartsWith("/AppHome", browser.Location);
    }
}
