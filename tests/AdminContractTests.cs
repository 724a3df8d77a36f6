/*
 * Drives the contract and user-contract admin screens through a Browser signed in as admin, and
 * checks each outcome both in the returned HTML and, through server.Sql, in the database. Tests
 * build their codes and names with Unique rather than fixed strings, so each check can find its
 * own rows among data left by other tests. SeenBy signs in as a linked user and compares the
 * contracts offered in the ticket filter with the tickets listed.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MzServiceTicker.Tests;

/// <summary>
/// xUnit does not run tests of one collection in parallel, so these tests never use the shared
/// server at the same time as the other "Server" classes.
/// </summary>
[Collection("Server")]
public class AdminContractTests : ServerTest
{
    public AdminContractTests(ServerFixture server) : base(server) { }

    /// <summary>
    /// Returns the page the post ends on; tests tell a saved contract from a refused one by
    /// browser.Location, which is the list after a save and the create form after a refusal.
    /// </summary>
    private static string CreateContract(Browser browser, string code, string name, string description = "d") =>
        browser.Post("/AdminContractsContracts/Create?idSelectedEnterprise=1",
            ("EnterpriseId", "1"), ("Code", code), ("Name", name), ("Description", description));

    private string ContractId(string code) => server.Sql($"SELECT Id FROM Contract WHERE Code = '{code}'");

    /// <summary>
    /// idSelectedUser picks whose link list the post returns to.
    /// </summary>
    private static string Link(Browser browser, string userId, string contractId) =>
        browser.Post($"/AdminUserContractsUserContracts/Create?idSelectedEnterprise=1&idSelectedUser={userId}",
            ("UserId", userId), ("EnterpriseId", "1"), ("ContractId", contractId));

    [Fact]
    public void ContractIsCreatedListedInCodeOrderAndDetailedWithTracking()
    {
        var browser = SignedIn();
        string prefix = Unique("K");
        Assert.Contains("name=\"Code\"", browser.Get("/AdminContractsContracts/Create?idSelectedEnterprise=1"));
        // B is created first, so finding A ahead of B on the list shows it is ordered by code, not
        // by creation.
        CreateContract(browser, prefix + "B", "N" + prefix + "B");
        string page = CreateContract(browser, prefix + "A", "N" + prefix + "A", "primeiro");
        Assert.Equal("/AdminContractsContracts?idSelectedEnterprise=1", browser.Location);
        Assert.True(page.IndexOf(prefix + "A") < page.IndexOf(prefix + "B"));
        Assert.Contains("/AdminContractsContracts/Create?idSelectedEnterprise=1", page);

        page = browser.Get("/AdminContractsContracts/Details/" + Browser.IdAfter(page, prefix + "A", "Details"));
        Assert.Contains("<td>N" + prefix + "A</td>", page);
        Assert.Contains("<td>primeiro</td>", page);
        // The tracking line must name admin, the user who posted the form.
        Assert.Contains("<p id=\"tracking\">Criado por admin em ", page);
    }

    /// <summary>
    /// Fill replaces the braced placeholders. Each row breaks one rule and keeps the other field
    /// valid: a space, a 3-letter name, a 33-character code, or a name or code already taken by the
    /// contract made first.
    /// </summary>
    [Theory]
    [InlineData("Ab c", "{code}", "Nome:não pode conter espaços.")]
    [InlineData("{name}", "AB CD", "Código:não pode conter espaços.")]
    [InlineData("Abc", "{code}", "Nome:no mínimo 4 caracteres.")]
    [InlineData("{name}", "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456", "Código:no máximo 32 caracteres.")]
    [InlineData("{used-name}", "{code}", "Já existe um contrato com este nome nesta empresa.")]
    [InlineData("{name}", "{used-code}", "O código do contrato já está em uso.")]
    public void CreateRefusesEachRule(string name, string code, string message)
    {
        var browser = SignedIn();
        string used = Unique("U");
        CreateContract(browser, used, "N" + used);
        string fresh = Unique("F");
        // If fresh were F1, "{name}" would give NF1 and "{code}" F1; "{used-name}" does not
        // contain "{name}", so the order of the replacements does no harm.
        string Fill(string value) => value.Replace("{name}", "N" + fresh).Replace("{code}", fresh)
            .Replace("{used-name}", "N" + used).Replace("{used-code}", used);

        string page = CreateContract(browser, Fill(code), Fill(name));
        Assert.StartsWith("/AdminContractsContracts/Create", browser.Location);
        Assert.Contains("<div class=\"validation-summary-errors\"><ul><li>" + message, page);
        // The count shows that the rejection wrote nothing, beyond showing a message.
        Assert.Equal("0", server.Sql($"SELECT COUNT(*) FROM Contract WHERE Code = '{Fill(code)}' AND Name = '{Fill(name)}'"));
    }

    [Fact]
    public void EditSavesCodeAndDescriptionAndRefusesACodeInUse()
    {
        var browser = SignedIn();
        string code = Unique("E"), other = Unique("O"), renamed = Unique("R");
        CreateContract(browser, code, "N" + code);
        CreateContract(browser, other, "N" + other);
        string id = ContractId(code);
        Assert.Contains("value=\"N" + code + "\"", browser.Get("/AdminContractsContracts/Edit/" + id));

        (string, string)[] Form(string newCode) => new[] { ("Id", id), ("EnterpriseId", "1"), ("Name", "N" + code), ("Code", newCode), ("Description", "nova") };
        // Name is the same in each post, so only Code and Description can change; the other
        // contract's code is refused before the valid edit is saved.
        Assert.Contains("O código do contrato já está em uso.", browser.Post("/AdminContractsContracts/Edit/" + id, Form(other)));
        browser.Post("/AdminContractsContracts/Edit/" + id, Form(renamed));
        Assert.Equal("/AdminContractsContracts?idSelectedEnterprise=1", browser.Location);
        // The expected text has the columns joined by "|", with admin as LastChangedBy.
        Assert.Equal($"{renamed}|nova|admin", server.Sql($"SELECT Code, Description, LastChangedBy FROM Contract WHERE Id = {id}"));
    }

    [Fact]
    public void DeleteRemovesTheContract()
    {
        var browser = SignedIn();
        string code = Unique("D");
        CreateContract(browser, code, "N" + code);
        string id = ContractId(code);
        Assert.Contains("Confirma a exclusão?", browser.Get("/AdminContractsContracts/Delete/" + id));
        string page = browser.Post("/AdminContractsContracts/Delete/" + id, ("Id", id), ("EnterpriseId", "1"));
        Assert.Equal("/AdminContractsContracts?idSelectedEnterprise=1", browser.Location);
        Assert.DoesNotContain(code, page);
        browser.Get("/AdminContractsContracts/Details/" + id);
        // Details of the removed id is expected to end on /AppHome/DeletedData.
        Assert.Equal("/AppHome/DeletedData", browser.Location);
    }

    [Fact]
    public void LinksOfAUserDecideTheContractsAndTicketsTheySeeOnTheTicketScreen()
    {
        var browser = SignedIn();
        string username = Unique("u"), a = Unique("A"), b = Unique("B"), c = Unique("C");
        string userId = NewUser(browser, username, "pass1");
        foreach (string code in new[] { a, b, c })
        {
            CreateContract(browser, code, "N" + code);
            // Each contract gets one ticket coded "T" plus the contract code, owned by user 1
            // rather than the new user, so the tickets that user sees should follow the links
            // alone.
            server.Sql($"INSERT INTO Ticket (Code, UserId, ContractId, EnterpriseId, TicketOpenDateTime) VALUES ('T{code}', 1, {ContractId(code)}, 1, datetime('now', 'localtime'))");
        }

        string index = $"/AdminUserContractsUserContracts/Index?idSelectedEnterprise=1&idSelectedUser={userId}";
        Assert.Contains($"/AdminUserContractsUserContracts/Create?idSelectedEnterprise=1&idSelectedUser={userId}", browser.Get(index));
        Link(browser, userId, ContractId(a));
        string page = Link(browser, userId, ContractId(b));
        Assert.Equal(index.Replace("/Index", ""), browser.Location);
        Assert.Contains($"<td>{username}</td>", page);
        Assert.Contains($"<td>{b}</td>", page);
        Assert.Contains("O usuário já está associado a este contrato.", Link(browser, userId, ContractId(a)));

        string linkId = Browser.IdAfter(page, b, "Edit").ToString();
        (string, string)[] Edit(string code) => new[] { ("Id", linkId), ("UserId", userId), ("EnterpriseId", "1"), ("ContractId", ContractId(code)) };
        // Pointing B's link at A is refused because A is already linked; pointing it at C then
        // succeeds.
        Assert.Contains("O usuário já está associado a este contrato.", browser.Post("/AdminUserContractsUserContracts/Edit/" + linkId, Edit(a)));
        browser.Post("/AdminUserContractsUserContracts/Edit/" + linkId, Edit(c));
        Assert.Equal(ContractId(c), server.Sql($"SELECT ContractId FROM UserContract WHERE Id = {linkId}"));
        // SeenBy sorts its result, and the codes begin with A and C, so the expected order is a,
        // then c.
        Assert.Equal(new[] { a, c }, SeenBy(username));

        page = browser.Get(index);
        string aLink = Browser.IdAfter(page, a, "Delete").ToString();
        Assert.Contains("Confirma a exclusão?", browser.Get("/AdminUserContractsUserContracts/Delete/" + aLink));
        browser.Post("/AdminUserContractsUserContracts/Delete/" + aLink, ("Id", aLink), ("ContractId", ContractId(a)), ("UserId", userId), ("EnterpriseId", "1"));
        Assert.Equal(new[] { c }, SeenBy(username));
    }

    /// <summary>Contract codes in the user's ticket filter; checks the listed tickets are exactly theirs.</summary>
    private string[] SeenBy(string username)
    {
        // A fresh Browser keeps the admin's session apart; the page returned by the linked user's
        // sign-in holds the ticket filter.
        var browser = new Browser(server);
        string page = browser.SignIn(username, "pass1");
        string select = Regex.Match(page, "name=\"filterContractId\">(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
        // Options whose value is not all digits are skipped.
        string[] contracts = Regex.Matches(select, "value=\"\\d+\">(\\w+)</option>").Select(m => m.Groups[1].Value).OrderBy(s => s).ToArray();
        // The capture drops the leading "T" of each ticket cell, leaving the contract code to
        // compare.
        string[] tickets = Regex.Matches(page, "<td>T([A-Z]\\w+)</td>").Select(m => m.Groups[1].Value).OrderBy(s => s).ToArray();
        Assert.Equal(contracts, tickets);
        return contracts;
    }
}
