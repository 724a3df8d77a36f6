/*
 * Checks navigation and language: switching the module with ChangeCurrentModule returns that
 * module's menu links, screen pages show their breadcrumb and title, and language changes alter
 * menus, titles and messages. Each test opens its own Browser. The language is shared across the
 * server, so a browser that is not signed in also sees it. Tests that change it put pt-BR back in
 * finally.
 */
using Xunit;

namespace MzServiceTicker.Tests;

[Collection("Server")]
public class NavigationTests : ServerTest
{
    public NavigationTests(ServerFixture server) : base(server) { }

    [Fact]
    public void ModuleSwitchShowsThatModulesScreens()
    {
        var browser = new Browser(server);
        browser.SignIn();

        string admin = browser.Get("/AppHome/ChangeCurrentModule?moduleKey=Admin");
        Assert.Contains("Logs:", admin);
        Assert.Contains("<a href=\"/AdminUsersUsers\" title=\"Cadastro de usuários\">Usuários</a>", admin);
        Assert.Contains("<a href=\"/AdminLogsLoginHistory\" title=\"Entradas de usuários no sistema\">Histórico de logins</a>", admin);
        // The trailing `" title` limits the check to a menu link to the screen.
        Assert.DoesNotContain("/SystemToolsChangePassword\" title", admin);

        string system = browser.Get("/AppHome/ChangeCurrentModule?moduleKey=System");
        Assert.Contains("Ferramentas:", system);
        Assert.Contains("<a href=\"/SystemToolsChangePassword\" title=\"Alterar a própria senha\">Alterar senha</a>", system);
        // Without that suffix, the path must not appear anywhere on the System page.
        Assert.DoesNotContain("/AdminUsersUsers", system);

        // The change-password screen opens with its confirmation field.
        Assert.Contains("name=\"PasswordConfirmation\"", browser.Get("/SystemToolsChangePassword"));
        string user = browser.Get("/AppHome/ChangeCurrentModule?moduleKey=User");
        Assert.Contains("Rastreamento:", user);
        Assert.Contains("<a href=\"/UserTrackPerAssetTrackPerAsset\" title=\"Leituras RFID de um ativo rastreado\">Leituras por ativo</a>", user);
        Assert.DoesNotContain("/AdminUsersUsers\" title", user);
    }

    [Fact]
    public void ScreenPageShowsItsBreadcrumbAndTitleAndHomeShowsTheHomeNames()
    {
        var browser = new Browser(server);
        // SignIn returns the page reached after redirects, which is the home screen.
        Assert.Contains("<h2 id=\"screen-title\">Início - Tickets de serviço</h2>", browser.SignIn());

        string page = browser.Get("/AdminLogsLoginHistory");
        Assert.Matches(@"<span>Logs ></span>\s*<span>Histórico de logins ></span>", page);
        Assert.Contains("<h2 id=\"screen-title\">Histórico de logins - Entradas de usuários no sistema</h2>", page);
    }

    [Fact]
    public void LanguageChangeSwitchesMenuAndMessagesAndBack()
    {
        var browser = new Browser(server);
        browser.SignIn();
        try
        {
            string page = browser.Get("/AppHome/ChangeLanguage?languageCode=es-AR");
            // ChangeLanguage on AppHome redirects back to /AppHome.
            Assert.Equal("/AppHome", browser.Location);
            Assert.Contains("Administración</a>", page);
            Assert.Contains("Inicio - Tickets de servicio", page);
            Assert.Contains("Historial de ingresos", browser.Get("/AppHome/ChangeCurrentModule?moduleKey=Admin"));
            // A fresh, not signed-in browser gets the Spanish error, which shows that the language
            // is not tied to the session.
            Assert.Contains("Usuario o contraseña inválidos.", new Browser(server).SignIn("admin", "wrong"));

            page = browser.Get("/Home/ChangeLanguage?languageCode=pt-BR");
            // The Home variant redirects to "/", the sign-in page.
            Assert.Equal("/", browser.Location);
            Assert.Contains("<button type=\"submit\">Entrar</button>", page);
        }
        finally
        {
            // Repeats the restore in case an assert above threw before it.
            browser.Get("/Home/ChangeLanguage?languageCode=pt-BR");
        }

        // After the restore, failed sign-ins are in Portuguese again.
        Assert.Contains("Usuário ou senha inválidos.", new Browser(server).SignIn("admin", "wrong"));
    }

    [Fact]
    public void AboutShowsTheTextOfTheCurrentLanguage()
    {
        var browser = new Browser(server);
        // About opens without signing in.
        Assert.Contains("<h2>Sobre o MzServiceTicker</h2>", browser.Get("/Home/About"));
        try
        {
            browser.Get("/Home/ChangeLanguage?languageCode=es-AR");
            Assert.Contains("<h2>Acerca de MzServiceTicker</h2>", browser.Get("/Home/About"));
        }
        finally
        {
            browser.Get("/Home/ChangeLanguage?languageCode=pt-BR");
        }
    }
}
