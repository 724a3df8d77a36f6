namespace MzServiceTicker.Ajax.AjaxServer
{
    using System;
    using MzServiceTickerBusiness.ReportData;
    using MzServiceTickerBusiness.ReportManager;
    using System.Collections.Generic;
    public class AjaxReport
    {
        public static AjaxMessage GetResponse(AjaxMessage ajaxMessage)
        {
            ReportTable report = new ReportTable();
            string errors = string.Empty;

            Dictionary<string, string> parameterList = new Dictionary<string, string>();
            parameterList = AjaxCommon.GetParamsFromMessage(ajaxMessage);

            AjaxMessage ajaxAnswer = new AjaxMessage();

            bool isSucces = true;

            switch (ajaxMessage.msgType)
            {
                case "TrackPerRfidCollPoint":
                    {
                        if (!AjaxCommon.CheckParamList(new string[] { "startDateTime", "endDateTime", "rfidCollPointId" }, parameterList, out errors))
                        { isSucces = false; break; }
                        TrackPerRfidCollPointManager trackPerRfidCollPointManager = new TrackPerRfidCollPointManager();
                        report = trackPerRfidCollPointManager.GetReport(Convert.ToInt32(parameterList["rfidCollPointId"]), Convert.ToDateTime(parameterList["startDateTime"]), Convert.ToDateTime(parameterList["endDateTime"]));
                        break;
                    }
                case "TrackPerTrackedAsset":
                    {
                        if (!AjaxCommon.CheckParamList(new string[] { "startDateTime", "endDateTime", "trackedAssetId" }, parameterList, out errors))
                        { isSucces = false; break; }
                        TrackPerTrackedAssetManager trackPerTrackedAssetManager = new TrackPerTrackedAssetManager();
                        report = trackPerTrackedAssetManager.GetReport(Convert.ToInt32(parameterList["trackedAssetId"]), Convert.ToDateTime(parameterList["startDateTime"]), Convert.ToDateTime(parameterList["endDateTime"]));
                        break;
                    }
                case "TrackPerRfidTag":
                    {
                        if (!AjaxCommon.CheckParamList(new string[] { "startDateTime", "endDateTime", "rfidTagSerial" }, parameterList, out errors))
                        { isSucces = false; break; }
                        TrackPerRfidTagManager trackPerRfidTag = new TrackPerRfidTagManager();
                        report = trackPerRfidTag.GetReport(parameterList["rfidTagSerial"], Convert.ToDateTime(parameterList["startDateTime"]), Convert.ToDateTime(parameterList["endDateTime"]));
                        break;
                    }
                default:
                    {
                        isSucces = false;
                        errors = "Report type " + ajaxMessage.msgType + " not found.";
                        break;
                    }
            }

            if (!isSucces)
            {
                ajaxAnswer.msgClass = "Report";
                ajaxAnswer.msgType = ajaxMessage.msgType;
                ajaxAnswer.msgStatus = "NOK";
                ajaxAnswer.msgStatusMessage = errors;
            }
            else
            {
                ajaxAnswer.msgClass = "Report";
                ajaxAnswer.msgType = ajaxMessage.msgType;
                ajaxAnswer.msgStatus = "OK";
                ajaxAnswer.msgStatusMessage = string.Empty;
                ajaxAnswer.msgData = ConvertReportTableToAjaxMessage(report);
            }

            return ajaxAnswer;
        }

        private static List<AjaxMessageItem> ConvertReportTableToAjaxMessage(ReportTable report)
        {
            List<AjaxMessageItem> ajaxMessageItemList = new List<AjaxMessageItem>();

            AjaxMessageItem headerItem = new AjaxMessageItem();
            headerItem.name = "title";
            headerItem.value = report.Title;
            ajaxMessageItemList.Add(headerItem);

            AjaxMessageItem trItem1;
            AjaxMessageItem trItem2;

            foreach (ReportRow row in report.THead)
            {
                trItem1 = new AjaxMessageItem();
                trItem1.name = "thead;tr";
                trItem1.value = string.Empty;
                ajaxMessageItemList.Add(trItem1);
                foreach (ReportCell cell in row.Cells)
                {
                    trItem2 = new AjaxMessageItem();
                    trItem2.name = "thead;th";
                    trItem2.value = cell.CellType + ";" + cell.CellValue.ToString();
                    ajaxMessageItemList.Add(trItem2);
                }
            }

            AjaxMessageItem trItem3;
            AjaxMessageItem trItem4;

            foreach (ReportRow row in report.TBody)
            {
                trItem3 = new AjaxMessageItem();
                trItem3.name = "tbody;tr";
                trItem3.value = string.Empty;
                ajaxMessageItemList.Add(trItem3);
                foreach (ReportCell cell in row.Cells)
                {
                    trItem4 = new AjaxMessageItem();
                    trItem4.name = "tbody;td";
                    if (cell.CellValue != null)
                    {
                        trItem4.value = cell.CellType + ";" + cell.CellValue.ToString();
                    }
                    else
                    {
                        trItem4.value = cell.CellType + "; - ";
                    }
                        
                    
                    ajaxMessageItemList.Add(trItem4);
                }
            }

            AjaxMessageItem trItem5;
            AjaxMessageItem trItem6;

            foreach (ReportRow row in report.TFoot)
            {
                trItem5 = new AjaxMessageItem();
                trItem5.name = "tfoot;tr";
                trItem5.value = string.Empty;
                ajaxMessageItemList.Add(trItem5);
                foreach (ReportCell cell in row.Cells)
                {
                    trItem6 = new AjaxMessageItem();
                    trItem6.name = "tfoot;td";
                    if (cell.CellValue != null)
                    {
                        trItem6.value = cell.CellType + ";" + cell.CellValue.ToString();
                    }
                    else
                    {
                        trItem6.value = cell.CellType + "; - ";
                    }
                    
                    ajaxMessageItemList.Add(trItem6);
                }
            }

            return ajaxMessageItemList;
        }
    }
}
