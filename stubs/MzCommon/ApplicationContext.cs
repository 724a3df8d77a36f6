// Stand-in for the maker's MzCommon library (MzCommon.ApplicationContext), which cannot be had:
// holds the application's name, physical path and current language for the whole application, and its
// user: in a web application, the user of each web session.
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace MzCommon.ApplicationContext
{
    public static class ApplicationContextHelper
    {
        private const string DEFAULT_LANGUAGE_CODE = "pt-BR";
        private const string APPLICATION_USER_KEY = "MzCommon.ApplicationUser";

        private static string applicationName = string.Empty;
        private static string applicationPath = string.Empty;
        private static string applicationUser = string.Empty;
        private static string currentLanguageCode = DEFAULT_LANGUAGE_CODE;
        private static bool webApplication = false;

        public static void Initializer(string name, string path, int majorVersion, int minorVersion, int buildVersion, bool isWebApplication)
        {
            applicationName = name;
            applicationPath = path.TrimEnd('/', '\\');
            currentLanguageCode = DEFAULT_LANGUAGE_CODE;
            webApplication = isWebApplication;
        }

        public static void SetApplicationUser(string username)
        {
            if (GetWebSession() != null)
            {
                GetWebSession()[APPLICATION_USER_KEY] = username;
            }
            else
            {
                applicationUser = username;
            }
        }

        public static string GetApplicationUser()
        {
            return (GetWebSession() != null ? GetWebSession()[APPLICATION_USER_KEY] as string : null) ?? applicationUser;
        }

        private static HttpSessionState GetWebSession()
        {
            return webApplication && HttpContext.Current != null ? HttpContext.Current.Session : null;
        }

        public static string GetApplicationName()
        {
            return applicationName;
        }

        public static string GetApplicationPath()
        {
            return applicationPath;
        }

        public static string GetCurrentLanguageCode()
        {
            return currentLanguageCode;
        }

        /// <summary>
        /// Changes the language of the whole application; a language without its resource file is ignored.
        /// </summary>
        public static void ChangeApplicationLanguage(string languageCode)
        {
            if (!string.IsNullOrEmpty(languageCode) && languageCode.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && File.Exists(applicationPath + "/" + applicationName + ".resources/" + languageCode + ".mzresource"))
            {
                currentLanguageCode = languageCode;
            }
        }
    }
}
