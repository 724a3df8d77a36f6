// Stand-in for the maker's MzCommon library (MzCommon.MessageHandler), which cannot be had:
// reads translated texts from <app path>/<app name>.resources/<language>.mzresource, one "key;text" a line.
using System.IO;

using MzCommon.ApplicationContext;

namespace MzCommon.MessageHandler
{
    public static class MessageGetter
    {
        public static string GetMessage(string key)
        {
            string resourceFile = ApplicationContextHelper.GetApplicationPath() + "/"
                + ApplicationContextHelper.GetApplicationName() + ".resources/"
                + ApplicationContextHelper.GetCurrentLanguageCode() + ".mzresource";

            foreach (string line in File.ReadAllLines(resourceFile))
            {
                string formattedLine = line.Trim();
                int separator = formattedLine.IndexOf(';');
                if (formattedLine.StartsWith("//") || formattedLine.StartsWith("!") || separator < 0)
                {
                    continue;
                }

                if (formattedLine.Substring(0, separator).Trim() == key)
                {
                    return formattedLine.Substring(separator + 1).Trim();
                }
            }

            return key;
        }

        public static string GetErrorMessage(string key)
        {
            return GetMessage(key);
        }
    }
}
