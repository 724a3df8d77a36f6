/*
 * Answers InternationalizationMessage requests. The msgType chooses a normal or an error message
 * lookup by messageCode. On success the text comes back as a single item named Message with status
 * OK; otherwise the reply has status NOK and the reason in msgStatusMessage.
 */
namespace MzServiceTicker.Ajax.AjaxServer
{
    using System.Collections.Generic;
    public static class AjaxInternationalization
    {
        public static AjaxMessage GetResponse(AjaxMessage ajaxMessage)
        {
            string message = string.Empty;
            string errors = string.Empty;
            bool isSucces = true;

            // Built before the switch, so a request with two items of the same name throws here
            // whatever its msgType.
            Dictionary<string, string> parameterList = AjaxCommon.GetParamsFromMessage(ajaxMessage);

            AjaxMessage ajaxAnswer = new AjaxMessage();
            AjaxMessageItem responseMessage;

            switch (ajaxMessage.msgType)
            {
                case "Message":
                    // When messageCode is absent, the break leaves the switch before the
                    // dictionary lookup, which would otherwise throw KeyNotFoundException.
                    if (!AjaxCommon.CheckParamList(new string[] { "messageCode" }, parameterList, out errors))
                    { isSucces = false; break; }
                    message = MzCommon.MessageHandler.MessageGetter.GetMessage(parameterList["messageCode"]);
                    break;
                case "ErrorMessage":
                    if (!AjaxCommon.CheckParamList(new string[] { "messageCode" }, parameterList, out errors))
                    { isSucces = false; break; }
                    message = MzCommon.MessageHandler.MessageGetter.GetErrorMessage(parameterList["messageCode"]);
                    break;
                default:
                    {
                        isSucces = false;
                        errors = "MsgType " + ajaxMessage.msgType + " not found.";
                        break;
                    }
            }

            // The NOK reply keeps the empty msgData list that the constructor created.
            if (!isSucces)
            {
                ajaxAnswer.msgClass = "InternationalizationMessage";
                ajaxAnswer.msgType = ajaxMessage.msgType;
                ajaxAnswer.msgStatus = "NOK";
                ajaxAnswer.msgStatusMessage = errors;
            }
            else
            {
                ajaxAnswer.msgClass = "InternationalizationMessage";
                ajaxAnswer.msgType = ajaxMessage.msgType;
                ajaxAnswer.msgStatus = "OK";
                ajaxAnswer.msgStatusMessage = string.Empty;
                responseMessage = new AjaxMessageItem();
                responseMessage.name = "Message";
                responseMessage.value = message;
                ajaxAnswer.msgData.Add(responseMessage);
            }
            return ajaxAnswer;
        }
    }
}
