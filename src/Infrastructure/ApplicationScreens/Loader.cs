/*
 * Resolves localized navigation texts. For a key, it reads the current language's navigation
 * resource file line by line and skips comment lines and blocks. It returns the message of the
 * first key;message line whose key matches, or an empty string if none does.
 * LoadScreenFromResourceFile only constructs a Screen, and the Screen constructor calls back into
 * this lookup for its name and title.
 */
using System;
using System.Linq;
using System.IO;

using MzCommon.ApplicationContext;

namespace MzServiceTicker.Infrastructure.ApplicationScreens
{
    public static class Loader
    {
        private const string RESOURCE_FILES_SUBPATH = @"resources\";
        private const string SCREEN_RESOURCE_FILE_EXTENSION = "mzscreenresource";

        private const char DEFAULT_SEPARATOR = ';';

        private const string COMMENT_STRING_1 = @"//";
        private const string COMMENT_STRING_2 = @"!";
        private const string COMMENT_OPENER_STRING = @"/*";
        private const string COMMENT_CLOSER_STRING = @"*/";

        public enum SectionTypes
        {
            Title,
            None
        }

        /// <summary>
        /// This method reads no file itself; both lookups happen in the Screen constructor.
        /// </summary>
        public static Screen LoadScreenFromResourceFile(string key, bool isTicketAdmin, bool isTicketWorker)
        {
            Screen screen = new Screen(key, isTicketAdmin, isTicketWorker);

            return screen;
        }

        /*
         * this method returns the name of a screen, title of a screen and other singular things like this from a .mzresource file
         * it will only load values within a 'navigation' section/screen and only if they have, at least, a key.
         */
        public static string LoadMessageFromNavigationResourceFile(string key)
        {
            //File system structure
            //App root
            //	- dll's
            //	- resources
            //		- es-AR.mzresource
            //		- pt-BR.mzresource
            //	- aspx files

            string resouceFilePath =
                ApplicationContextHelper.GetApplicationPath() 
                + "/"
                + ApplicationContextHelper.GetApplicationName() + ".resources" + "/";

            // With language code es-AR, the file is <application path>/<application
            // name>.resources/es-AR.navigation.mzscreenresource. The whole file is read on every
            // call, and File.ReadAllLines throws if it is missing.
            string resourceFileAndPath = resouceFilePath
                                             + ApplicationContextHelper.GetCurrentLanguageCode() + ".navigation." + SCREEN_RESOURCE_FILE_EXTENSION;

            //es-AR.mzresource
            string[] fileLines = System.IO.File.ReadAllLines(resourceFileAndPath);

            bool isCommented = false;

            // Each line is trimmed first. Lines of two or more characters that begin with // or !
            // are skipped. Shorter lines, including empty ones, go on but are too short to hold a
            // non-empty key plus the separator.
            foreach (string line in fileLines)
            {
                //check commencts, formats all
                string formattedLine = line.Trim();

                //first empty line
                if (formattedLine.Length < COMMENT_STRING_1.Length
                        || formattedLine.Length < COMMENT_STRING_2.Length
                        || (formattedLine.Substring(0, COMMENT_STRING_1.Length) != COMMENT_STRING_1
                        && formattedLine.Substring(0, COMMENT_STRING_2.Length) != COMMENT_STRING_2)
                    )
                {
                    if (formattedLine.Length >= COMMENT_OPENER_STRING.Length && formattedLine.Substring(0, COMMENT_OPENER_STRING.Length) == COMMENT_OPENER_STRING)
                    {
                        isCommented = true;
                    }

                    if (formattedLine.Length >= COMMENT_CLOSER_STRING.Length && formattedLine.Substring(0, COMMENT_CLOSER_STRING.Length) == COMMENT_CLOSER_STRING)
                    {
                        isCommented = false;
                    }

                    if (!isCommented)
                    {
                        string[] lineMembers = formattedLine.Split(DEFAULT_SEPARATOR);

                        // The line must split on ; into exactly two parts: Admin.Users.Name;Users
                        // gives key Admin.Users.Name and message Users. A message containing a
                        // semicolon, or a line without one, is never returned.
                        if (lineMembers.Length == 2
                                && lineMembers[0] != null
                                && lineMembers[1] != null
                                )
                        {
                            string lineScreenKey = lineMembers[0].Trim();
                            string lineScreenMessage = lineMembers[1].Trim();

                            // The comparison is exact and case-sensitive, and the first matching
                            // line wins, so a repeated key further down the file is ignored.
                            if (lineScreenKey == key)
                            {
                                return lineScreenMessage;
                            }
                        }
                    }
                }
            }

            // No match returns an empty string rather than throwing; NavMenu is what rejects empty
            // group and screen names.
            return string.Empty;
        }
    }
}
