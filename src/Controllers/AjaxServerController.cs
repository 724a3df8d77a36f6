/*
 * Serves one AJAX endpoint that routes each AjaxMessage by its msgClass to AjaxSelectList,
 * AjaxInternationalization or AjaxReport and returns the reply as JSON. Any exception becomes a
 * JSON message with status "NOK" instead of an HTTP error.
 */
using MzCommon.ExceptionHandler;
using MzServiceTicker.Ajax.AjaxServer;
using MzServiceTicker.Infrastructure;
using MzServiceTicker.Infrastructure.Session;
using System;
using System.Web.Mvc;

namespace MzServiceTicker.Controllers
{
    public class AjaxServerController : BaseController
    {

        public ActionResult GetData(AjaxMessage ajaxMessage)
        {
            try
            {
                AjaxMessage ajaxResponseMessage = new AjaxMessage();
                switch (ajaxMessage.msgClass)
                {
                    case "SelectList":
                        ajaxResponseMessage = AjaxSelectList.GetResponse(ajaxMessage);
                        break;
                    case "InternationalizationMessage":
                        ajaxResponseMessage = AjaxInternationalization.GetResponse(ajaxMessage);
                        break;
                    case "Report":
                        ajaxResponseMessage = AjaxReport.GetResponse(ajaxMessage);
                        break;
                    // An unknown msgClass is logged and answered with a new, empty AjaxMessage
                    // rather than an error status.
                    default:
                        ApplicationLog.ErrorLog("Invalid msgClass request received from AjaxServer: " + ajaxMessage.msgClass);
                        break;
                }

                // AllowGet lets the endpoint be called with GET. Raising MaxJsonLength to
                // Int32.MaxValue keeps large replies from exceeding the serializer's default
                // length limit.
                var jsonResponse = Json(ajaxResponseMessage, JsonRequestBehavior.AllowGet);
                jsonResponse.MaxJsonLength = Int32.MaxValue;
                return jsonResponse;
            }
            catch (Exception ex)
            {
                string error = "Exception at server side at AjaxServerController:Get. Message:" + ExceptionMessageParser.GetFormattedString(ex);
                AjaxMessage ajaxResponseMessage = new AjaxMessage();
                // The error reply always carries msgClass "ReportData", whatever class was
                // requested. It keeps the request's msgType and puts the formatted exception in
                // msgStatusMessage.
                ajaxResponseMessage.msgClass = "ReportData";
                ajaxResponseMessage.msgType = ajaxMessage.msgType;
                ajaxResponseMessage.msgStatus = "NOK";
                ajaxResponseMessage.msgStatusMessage = error;

                var jsonResponse = Json(ajaxResponseMessage, JsonRequestBehavior.AllowGet);
                jsonResponse.MaxJsonLength = Int32.MaxValue;
                return jsonResponse;
            }
        }


    }
}
