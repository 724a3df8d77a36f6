/*
 * Covers signing in and out with the seed user admin/admin. A good sign-in lands on the ticket
 * screen with the header, adds a Log row and sets LastLogon. Bad sign-ins stay on the form and
 * leave LastLogon as it was. After logout, the app pages lead to the invalid-session page. The
 * error pages render.
 */
using Xunit;

namespace MzServiceTicker.Tests;

[Collection("Server")]
public class SignInTests : ServerTest
{
    public SignInTests(ServerFixture server) : base(server) { }

    [Fact]
    public void StartServesTheSignInPage()
    {
        string page = new Browser(server).Get("/");
        Assert.Contains("name=\"username\"", page);
        Assert.Contains("name=\"password\"", page);
    }

    [Fact]
    public void SeedUserSignsInToTheTicketScreenAndTheLoginIsLogged()
    {
        var browser = new Browser(server);
        string page = browser.SignIn();
        // StartsWith allows a query string after /AppHome.
        Assert.StartsWith("/AppHome", browser.Location);
        Assert.Contains("<b id=\"header-user\">admin</b>", page);
        Assert.Contains("<span id=\"header-enterprise\">MzServiceTicker</span>", page);
        Assert.Contains("name=\"filterContractId\"", page);
        Assert.Contains("<table id=\"list\">", page);
        // Contains is used because the shared server holds many login rows; 2 is the LogType of a
        // login.
        Assert.Contains("2|admin|Login de usuário: admin", server.Sql("SELECT LogType, Username, Message FROM Log"));

        string lastLogon = server.Sql("SELECT LastLogon FROM User WHERE Username = 'admin'");
        // DateTime.Parse reads the stored value as local time, so it must lie within one minute
        // before now.
        Assert.InRange(DateTime.Now - DateTime.Parse(lastLogon), TimeSpan.Zero, TimeSpan.FromMinutes(1));
        // The details page shows the first 16 characters, which in a yyyy-MM-dd HH:mm:ss value are
        // the date and time to the minute.
        Assert.Contains("<td>" + lastLogon[..16] + "</td>", browser.Get("/AdminUsersUsers/Details/1"));
    }

    [Theory]
    [InlineData("admin", "wrong")]
    [InlineData("", "admin")]
    public void WrongPasswordOrEmptyUserStaysOnSignInWithUserNotFound(string username, string password)
    {
        // Read before the attempt, so the last line can show that a failed sign-in leaves it
        // unchanged.
        string lastLogon = server.Sql("SELECT LastLogon FROM User WHERE Username = 'admin'");
        var browser = new Browser(server);
        string page = browser.SignIn(username, password);
        // No redirect follows: the form post answers the sign-in page itself.
        Assert.Equal("/Home/Index", browser.Location);
        Assert.Contains("<p id=\"login-message\">Usuário ou senha inválidos.</p>", page);
        Assert.Equal(lastLogon, server.Sql("SELECT LastLogon FROM User WHERE Username = 'admin'"));
    }

    [Fact]
    public void SignOutEndsTheSessionAndInvalidSessionRenders()
    {
        var browser = new Browser(server);
        browser.SignIn();
        Assert.Contains("name=\"username\"", browser.Get("/AppHome/Logout"));
        string page = browser.Get("/AppHome/Index");
        // After logout, an app page redirects to InvalidSession.
        Assert.Equal("/AppHome/InvalidSession", browser.Location);
        Assert.Contains("Sessão inválida ou expirada.", page);
    }

    [Fact]
    public void ErrorPagesRender()
    {
        var browser = new Browser(server);
        browser.SignIn();
        Assert.Contains("O registro não existe mais.", browser.Get("/AppHome/DeletedData"));
        // The query text, decoded from %20, is shown as the message.
        Assert.Contains("<p id=\"exception-message\">falha de teste</p>", browser.Get("/AppHome/Exception?exceptionMessage=falha%20de%20teste"));
    }
}
