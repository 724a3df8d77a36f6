/*
 * Defines the request and reply shape used by the Ajax responders: a class and type that route the
 * message, a status with its text, and an ordered list of name/value items.
 */
namespace MzServiceTicker.Ajax.AjaxServer
{
    using System.Collections.Generic;

    public class AjaxMessage
    {
        public string msgClass { get; set; }
        public string msgType { get; set; }
        public List<AjaxMessageItem> msgData { get; set; }
        // OK ou NOK
        public string msgStatus { get; set; }
        public string msgStatusMessage { get; set; }

        public AjaxMessage()
        {
            msgClass = string.Empty;
            msgType = string.Empty;
            msgData = new List<AjaxMessageItem>();
            // Defaults to NOK, so a reply whose status is never set reads as failed.
            msgStatus = "NOK";
            msgStatusMessage = string.Empty;
        }
    }

    public class AjaxMessageItem
    {
        public string name { get; set; }
        public string value { get; set; }

        public AjaxMessageItem()
        {
            name = string.Empty;
            value = string.Empty;
        }
    }
}
