// Stand-in for the maker's MzCommon library (MzCommon.ApplicationContext), which cannot be had:
// holds the application's name, physical path, user and current language for the whole application.
using System.IO;

namespace MzCommon.ApplicationContext
{
    public static class ApplicationContextHelper
    {
        private const string DEFAULT_LANGUAGE_CODE = "pt-BR";

        private static string applicationName = string.Empty;
        private static string applicationPath = string.Empty;
        private static string applicationUser = string.Empty;
        private static string currentLanguageCode = DEFAULT_LANGUAGE_CODE;

        public static void Initializer(string name, string path, int majorVersion, int minorVersion, int buildVersion, bool isWebApplication)
        {
            applicationName = name;
            applicationPath = path.TrimEnd('/', '\\');
            currentLanguageCode = DEFAULT_LANGUAGE_CODE;
        }

        public static void SetApplicationUser(string username)
        {
            applicationUser = username;
        }

        public static string GetApplicationUser()
        {
            return applicationUser;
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
