/*
 * Handles the landing pages. It shows the login form, and it authenticates posted credentials
 * through SessionControl, redirecting to AppHome on success. It also serves an About page read
 * from disk in the current language and switches the session language.
 */
using System;
using System.Web;
using System.Web.Mvc;

using MzServiceTicker.Infrastructure.Session;
using MzServiceTicker.ViewModels;

using System.IO;
using MzCommon;
using APPLICATION_CONTEXT = MzCommon.ApplicationContext.ApplicationContextHelper;

namespace MzServiceTicker.Controllers
{
    public class HomeController : BaseController
    {
        public ActionResult Index()
        {
            // Opening the login page ends a session that is no longer valid; a valid session is
            // left as it is.
            if (!SessionControl.IsValid())
                SessionControl.EndSession();

            HomeViewModel hvm = new HomeViewModel();
            hvm.LoginMessage = string.Empty;

            return View(hvm);
        }

        [HttpPost]
        public ActionResult Index(string username, string password)
        {
            try
            {
                HomeViewModel hvm = new HomeViewModel();
                hvm.LoginMessage = string.Empty;

                string loginMessage;

                // On failure, the form is shown again with the message AuthenticateUser returned.
                // On success, only the redirect happens here.
                if (!SessionControl.AuthenticateUser(username, password, out loginMessage))
                {
                    hvm.LoginMessage = loginMessage;
                    return View(hvm);
                }

                return RedirectToAction("Index", "AppHome");
            }
            catch (Exception ex)
            {
                // Any exception during login is shown to the user as the login message, not as an
                // error page.
                HomeViewModel hvm = new HomeViewModel();
                hvm.LoginMessage = ex.Message;
                return View(hvm);
            }
        }

        public ActionResult About()
        {
            // The path is application path + "/" + application name + ".resources/" + language
            // code + ".about.html"; with code es-AR the file is es-AR.about.html. Loader reads its
            // navigation file from this same folder.
            string aboutFilePath = APPLICATION_CONTEXT.GetApplicationPath() + "/" +
                APPLICATION_CONTEXT.GetApplicationName() 
                + ".resources/"
                + APPLICATION_CONTEXT.GetCurrentLanguageCode() 
                + ".about.html";//env + page name + extension

            // File.ReadAllLines throws if no file exists for the current language, and nothing in
            // this action catches it.
            string[] lines = System.IO.File.ReadAllLines(aboutFilePath);

            HomeViewModel hvm = new HomeViewModel();
            hvm.JumbotronHtml = lines;

            return View("About", hvm);
        }

        public ActionResult ChangeLanguage(string languageCode)
        {
            SessionControl.ChangeApplicationLanguage(languageCode);
            // After the language is switched, the user is redirected to the GET Index so the login
            // page is rendered again.
            return RedirectToAction("Index");
        }
    }
}
