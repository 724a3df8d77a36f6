/*
 * Shared helpers for the Ajax responders: they turn a request's name/value items into a
 * dictionary, check that required names are present, and build a TOOBIG reply that keeps the
 * request's class and type but carries no data.
 */
namespace MzServiceTicker.Ajax.AjaxServer
{
    using System.Collections.Generic;
    using System.Linq;
    
    public static class AjaxCommon
    {
        public static AjaxMessage BuildAjaxTooBigErrorMessage(AjaxMessage ajaxMessage)
        {
            return new AjaxMessage()
            {
                msgClass = ajaxMessage.msgClass,
                msgType = ajaxMessage.msgType,
                msgStatus = "TOOBIG",
                msgData = new List<AjaxMessageItem>(),
                msgStatusMessage = "Message too big to go through Json."
            };
        }

        public static Dictionary<string, string> GetParamsFromMessage(AjaxMessage ajaxMessage)
        {
            Dictionary<string, string> paramList = new Dictionary<string, string>();
            // Dictionary.Add throws ArgumentException when two items share a name. A null value is
            // stored as an empty string, so callers always read non-null values.
            foreach (var parameter in ajaxMessage.msgData)
            {
                if (parameter.value != null)
                {
                    paramList.Add(parameter.name, parameter.value);
                }
                else
                {
                    paramList.Add(parameter.name, string.Empty);
                }
            }

            return paramList;
        }

        public static bool CheckParamList(string[] parameterName, Dictionary<string, string> dictionary, out string errorMessage)
        {

            errorMessage = string.Empty;
            // Stops at the first missing name, so the message names only that one; an empty name
            // array returns true.
            foreach (var item in parameterName)
            {
                if (!dictionary.Any(record => record.Key == item))
                {
                    errorMessage = "Parameter " + item + " not found in message.";
                    return false;
                }
            }

            return true;
        }
    }
}
