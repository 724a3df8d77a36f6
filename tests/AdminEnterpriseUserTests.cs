/*
 * Exercises the enterprise and user admin screens as admin: creating, rule checks, editing,
 * deleting, changing a password, and whether a user can still sign in afterwards. Before an edit
 * or delete is posted, Form checks that the page carries its hidden key fields with the right
 * values. SignsIn uses a separate Browser, which leaves the admin's session alone. Outcomes are
 * read from browser.Location, from the returned HTML and, through server.Sql, from the database.
 */
using Xunit;

namespace MzServiceTicker.Tests;

[Collection("Server")]
public class AdminEnterpriseUserTests : ServerTest
{
    /// <summary>
    /// UsersOf1 is the user list of enterprise 1, where saved user edits, password changes and
    /// deletes are expected to land.
    /// </summary>
    private const string Ent = "/AdminEnterprisesEnterprises", Users = "/AdminUsersUsers", UsersOf1 = Users + "?idSelectedEnterprise=1";

    public AdminEnterpriseUserTests(ServerFixture server) : base(server) { }

    /// <summary>
    /// The EIN is built from the name, so a Unique name also gives a fresh EIN; the id is read from
    /// the Edit link that follows the name.
    /// </summary>
    private static int NewEnterprise(Browser browser, string name)
    {
        string page = browser.Post(Ent + "/Create", ("Name", name), ("EIN", name + "-EIN"), ("Description", "d"), ("Enabled", "true"));
        Assert.Equal(Ent, browser.Location);
        return Browser.IdAfter(page, name, "Edit");
    }

    /// <summary>
    /// Returns the page unchanged, so the call can sit inside another assertion on the same page.
    /// </summary>
    private static string Form(string page, params (string, object)[] hidden)
    {
        foreach (var (name, value) in hidden)
        {
            Assert.Contains($"name=\"{name}\" type=\"hidden\" value=\"{value}\"", page);
        }
        return page;
    }

    /// <summary>
    /// A sign-in counts as accepted only when it lands under /AppHome.
    /// </summary>
    private bool SignsIn(string username, string password)
    {
        var browser = new Browser(server);
        browser.SignIn(username, password);
        return browser.Location.StartsWith("/AppHome");
    }

    [Fact]
    public void CreatedEnterpriseIsListedWithItsTrackingString()
    {
        var browser = SignedIn();
        string name = Unique("E");
        Assert.Contains("name=\"EIN\"", browser.Get(Ent + "/Create"));
        NewEnterprise(browser, name);
        // The row is the HTML from the name's cell to its closing tr, which keeps the checks on
        // this enterprise.
        string row = browser.Get(Ent).Split($"<td>{name}</td>")[1].Split("</tr>")[0];
        Assert.Contains($"<td>{name}-EIN</td>", row);
        Assert.Contains("Criado por admin em", row);
    }

    /// <summary>
    /// Each row breaks one rule: a space, 3 characters, 34 characters, a 3- or 34-character EIN, a
    /// 257-character description, or an EIN expected to belong to an enterprise already in the
    /// database, since no test here creates it.
    /// </summary>
    [Theory]
    [InlineData("Bad Name", "ABCD", 0, "Nome:não pode conter espaços.")]
    [InlineData("abc", "ABCD", 0, "Nome:no mínimo 4 caracteres.")]
    [InlineData("N123456789012345678901234567890123", "ABCD", 0, "Nome:no máximo 32 caracteres.")]
    [InlineData("Name", "ABC", 0, "CNPJ:no mínimo 4 caracteres.")]
    [InlineData("Name", "E123456789012345678901234567890123", 0, "CNPJ:no máximo 32 caracteres.")]
    [InlineData("Name", "ABCD", 257, "Descrição:no máximo 256 caracteres.")]
    [InlineData("Name", "00000000000100", 0, "Já existe uma empresa com este CNPJ.")]
    public void EnterpriseCreateRulesAnswerWithTheirMessage(string name, string ein, int description, string message)
    {
        var browser = SignedIn();
        // The description is that many 'd's, and empty when the count is 0; Enabled is not posted.
        string page = browser.Post(Ent + "/Create", ("Name", name), ("EIN", ein), ("Description", new string('d', description)));
        Assert.Equal(Ent + "/Create", browser.Location);
        Assert.Contains(message, page);
    }

    [Fact]
    public void EditingAnEnterpriseSavesEinNameDescriptionAndEnabled()
    {
        var browser = SignedIn();
        string name = Unique("E"), renamed = Unique("R");
        int id = NewEnterprise(browser, name);
        // The edit form must be filled in with the stored EIN and carry the Id as a hidden field.
        Assert.Contains($"name=\"EIN\" type=\"text\" value=\"{name}-EIN\"", Form(browser.Get($"{Ent}/Edit/{id}"), ("Id", id)));
        string page = browser.Post(Ent + "/Edit", ("Id", id.ToString()), ("EIN", renamed + "-EIN"), ("Name", renamed), ("Description", "nova"), ("Enabled", "false"));
        Assert.Equal(Ent, browser.Location);
        Assert.Contains("Alterado por admin", page.Split($"<td>{renamed}</td>")[1].Split("</tr>")[0]);
        // The admin's header still shows its own enterprise, so editing another enterprise does
        // not change it.
        Assert.Contains("<span id=\"header-enterprise\">MzServiceTicker</span>", browser.Get("/AppHome"));
        // Enabled posted as "false" is expected to be stored as 0.
        Assert.Equal($"{renamed}-EIN|{renamed}|nova|0", server.Sql($"SELECT EIN, Name, Description, Enabled FROM Enterprise WHERE Id={id}"));
    }

    [Fact]
    public void DeletingAnEnterpriseRemovesIt()
    {
        var browser = SignedIn();
        string name = Unique("E");
        int id = NewEnterprise(browser, name);
        Assert.Contains("Confirma a exclusão?", Form(browser.Get($"{Ent}/Delete/{id}"), ("Id", id)));
        Assert.DoesNotContain(name, browser.Post(Ent + "/Delete", ("Id", id.ToString()), ("Name", name)));
        Assert.Equal(Ent, browser.Location);
        Assert.Equal("0", server.Sql($"SELECT COUNT(*) FROM Enterprise WHERE Id={id}"));
    }

    [Fact]
    public void UsersOfTheChosenEnterpriseAreListedInUserNameOrderAndANewOneSignsIn()
    {
        var browser = SignedIn();
        // The list of this new enterprise is expected to hold only the two users made here,
        // without admin.
        int ent = NewEnterprise(browser, Unique("E"));
        string createUrl = $"{Users}/Create?idSelectedEnterprise={ent}";
        Assert.Contains($"href=\"{createUrl}\"", browser.Get($"{Users}?idSelectedEnterprise={ent}"));
        Form(browser.Get(createUrl), ("EnterpriseId", ent));
        // Both usernames share the suffix g, and b is created before a, so listing a first shows
        // ordering by username.
        string g = Unique("");
        NewUser(browser, "b" + g, "senha1", ent);
        NewUser(browser, "a" + g, "secreta", ent);
        Assert.Equal($"{Users}?idSelectedEnterprise={ent}", browser.Location);
        string list = browser.Get(browser.Location).Split("<table id=\"list\">")[1];
        // (?s) lets . cross line breaks; the lookahead fails if any admin cell is in the table,
        // and a's cell must then come before b's.
        Assert.Matches($"^(?s)(?!.*<td>admin</td>).*<td>a{g}</td>.*<td>b{g}</td>", list);
        Assert.True(SignsIn("a" + g, "secreta"));
    }

    /// <summary>
    /// An empty username becomes a Unique one and an empty field leaves the form valid, so each row
    /// breaks only what it names; "admin" is a username already taken.
    /// </summary>
    [Theory]
    [InlineData("bad user", "", "Usuário:não pode conter espaços.")]
    [InlineData("abc", "", "Usuário:no mínimo 4 caracteres.")]
    [InlineData("u123456789012345678901234567890123", "", "Usuário:no máximo 32 caracteres.")]
    [InlineData("", "Description", "Descrição:no máximo 256 caracteres.")]
    [InlineData("", "Email", "E-mail:no máximo 256 caracteres.")]
    [InlineData("", "PhoneNumber1", "Telefone 1:no máximo 32 caracteres.")]
    [InlineData("", "PhoneNumber2", "Telefone 2:no máximo 32 caracteres.")]
    [InlineData("", "Password", "Senha:no mínimo 4 caracteres.")]
    [InlineData("", "PasswordConfirmation", "Senha:a senha e a confirmação não conferem.")]
    [InlineData("admin", "", "Já existe um usuário com este nome de usuário.")]
    public void UserCreateRulesAnswerWithTheirMessage(string username, string field, string message)
    {
        var fields = new Dictionary<string, string> { ["EnterpriseId"] = "1", ["Username"] = username == "" ? Unique("u") : username,
            ["Enabled"] = "true", ["Password"] = "abcd", ["PasswordConfirmation"] = "abcd" };
        if (field != "")
        {
            // For Password, "abc" is too short while the confirmation stays "abcd"; for
            // PasswordConfirmation, "abc" differs from "abcd". Phone fields get 33 nines and the
            // other fields 257.
            fields[field] = field.StartsWith("Password") ? "abc" : new string('9', field.StartsWith("Phone") ? 33 : 257);
        }
        var browser = SignedIn();
        string page = browser.Post(Users + "/Create", fields.Select(f => (f.Key, f.Value)).ToArray());
        Assert.Equal(Users + "/Create", browser.Location);
        // The refused form must still carry EnterpriseId 1 as a hidden field.
        Assert.Contains(message, Form(page, ("EnterpriseId", 1)));
    }

    [Fact]
    public void UserDetailsShowTheTrackingStringAndEditIsSavedAsTheEditors()
    {
        var browser = SignedIn();
        string username = Unique("u");
        string id = NewUser(browser, username, "senha1");
        Assert.Contains("<p id=\"tracking\">Criado por admin em", browser.Get($"{Users}/Details/{id}"));
        Assert.True(SignsIn(username, "senha1"));
        Form(browser.Get($"{Users}/Edit/{id}"), ("Id", id), ("EnterpriseId", 1));
        // IsTicketWorker is posted and IsAdmin is not, so the row is expected to read IsAdmin 0
        // and IsTicketWorker 1.
        browser.Post(Users + "/Edit", ("Id", id.ToString()), ("EnterpriseId", "1"), ("Name", "Novo Nome"), ("Email", "n@x.com"),
            ("PhoneNumber1", "123"), ("IsTicketWorker", "true"), ("Enabled", "true"));
        Assert.Equal(UsersOf1, browser.Location);
        Assert.Equal("Novo Nome|n@x.com|123|0|1|1", server.Sql($"SELECT Name, Email, PhoneNumber1, IsAdmin, IsTicketWorker, Enabled FROM User WHERE Id={id}"));
        // After the edit, the tracking line adds who changed the user after the creation part.
        Assert.Contains(". Alterado por admin em", browser.Get($"{Users}/Details/{id}"));
    }

    [Fact]
    public void ChangedPasswordReplacesTheOldOne()
    {
        var browser = SignedIn();
        string username = Unique("u");
        string id = NewUser(browser, username, "velha1");
        Assert.Contains("name=\"PasswordConfirmation\"", Form(browser.Get($"{Users}/ChangePassword/{id}"), ("Id", id), ("EnterpriseId", 1)));
        browser.Post(Users + "/ChangePassword", ("Id", id.ToString()), ("EnterpriseId", "1"), ("Password", "nova12"), ("PasswordConfirmation", "nova12"));
        Assert.Equal(UsersOf1, browser.Location);
        Assert.False(SignsIn(username, "velha1"));
        Assert.True(SignsIn(username, "nova12"));
    }

    [Fact]
    public void DeletedUserCannotSignInAnymore()
    {
        var browser = SignedIn();
        string username = Unique("u");
        string id = NewUser(browser, username, "senha1");
        Assert.True(SignsIn(username, "senha1"));
        Assert.Contains("Confirma a exclusão?", Form(browser.Get($"{Users}/Delete/{id}"), ("Id", id), ("EnterpriseId", 1)));
        Assert.DoesNotContain(username, browser.Post(Users + "/Delete", ("Id", id.ToString()), ("EnterpriseId", "1")));
        Assert.Equal(UsersOf1, browser.Location);
        Assert.False(SignsIn(username, "senha1"));
    }
}
