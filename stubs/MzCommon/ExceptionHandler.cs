// Stand-in for the maker's MzCommon library (MzCommon.ExceptionHandler), which cannot be had.
using System;

namespace MzCommon.ExceptionHandler
{
    public class MzException : Exception
    {
        public MzException(string message) : base(message)
        {
        }
    }

    public static class ExceptionMessageParser
    {
        /// <summary>
        /// One line with the type and message of the exception and of each inner exception.
        /// </summary>
        public static string GetFormattedString(Exception exception)
        {
            string formattedString = string.Empty;
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                formattedString += (formattedString.Length > 0 ? " -> " : string.Empty) + current.GetType().Name + ": " + current.Message;
            }

            return formattedString;
        }
    }
}
