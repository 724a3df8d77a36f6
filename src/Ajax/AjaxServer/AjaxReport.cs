/*
 * Serves Report requests. The msgType picks one of three report managers, and the required
 * parameters are checked and converted before the call. The returned ReportTable is then flattened
 * into an ordered list of name/value items for the reply. An absent parameter or an unknown type
 * yields a NOK reply with the reason. Exceptions from parsing or from the managers are not caught
 * here and leave the method.
 */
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
            // Given an initial value so it is definitely assigned; it is read only when one of the
            // cases succeeds.
            ReportTable report = new ReportTable();
            string errors = string.Empty;

            Dictionary<string, string> parameterList = AjaxCommon.GetParamsFromMessage(ajaxMessage);

            AjaxMessage ajaxAnswer = new AjaxMessage();

            bool isSucces = true;

            switch (ajaxMessage.msgType)
            {
                case "TrackPerRfidCollPoint":
                    {
                        // All three report types need a start and an end time, and this one also
                        // needs a numeric collection point id. A failed check breaks out of the
                        // switch before any value is parsed.
                        if (!AjaxCommon.CheckParamList(new string[] { "startDateTime", "endDateTime", "rfidCollPointId" }, parameterList, out errors))
                        { isSucces = false; break; }
                        TrackPerRfidCollPointManager trackPerRfidCollPointManager = new TrackPerRfidCollPointManager();
                        // Convert.ToInt32 and Convert.ToDateTime parse the text with the current
                        // culture. An empty or malformed value, including the empty string a null
                        // item was turned into, throws FormatException.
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
                        // The tag serial is passed on as text, unlike the two numeric ids.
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
                // Replaces the empty default list with the flattened table.
                ajaxAnswer.msgData = ConvertReportTableToAjaxMessage(report);
            }

            return ajaxAnswer;
        }

        /// <summary>
        /// Flattens a table into a list whose order carries the structure. It starts with one title
        /// item, then handles thead, tbody and tfoot in that order: each row gives a marker item
        /// with an empty value, followed by one item per cell whose value is CellType, a semicolon
        /// and the cell value. Every cell item up to the next row marker belongs to that row.
        /// Example: a body row with cells of types t1 and t2 and values 7 and null gives tbody;tr,
        /// then tbody;td with t1;7, then tbody;td with t2; - .
        /// </summary>
        private static List<AjaxMessageItem> ConvertReportTableToAjaxMessage(ReportTable report)
        {
            List<AjaxMessageItem> ajaxMessageItemList = new List<AjaxMessageItem>();

            AjaxMessageItem headerItem = new AjaxMessageItem();
            headerItem.name = "title";
            headerItem.value = report.Title;
            ajaxMessageItemList.Add(headerItem);

            AjaxMessageItem headRowItem;
            AjaxMessageItem headCellItem;

            foreach (ReportRow row in report.THead)
            {
                headRowItem = new AjaxMessageItem();
                headRowItem.name = "thead;tr";
                headRowItem.value = string.Empty;
                ajaxMessageItemList.Add(headRowItem);
                foreach (ReportCell cell in row.Cells)
                {
                    headCellItem = new AjaxMessageItem();
                    headCellItem.name = "thead;th";
                    // Header cells are named th, while body and footer cells are named td.
                    headCellItem.value = cell.CellType + ";" + cell.CellValue.ToString();
                    ajaxMessageItemList.Add(headCellItem);
                }
            }

            AjaxMessageItem bodyRowItem;
            AjaxMessageItem bodyCellItem;

            foreach (ReportRow row in report.TBody)
            {
                bodyRowItem = new AjaxMessageItem();
                bodyRowItem.name = "tbody;tr";
                bodyRowItem.value = string.Empty;
                ajaxMessageItemList.Add(bodyRowItem);
                foreach (ReportCell cell in row.Cells)
                {
                    bodyCellItem = new AjaxMessageItem();
                    bodyCellItem.name = "tbody;td";
                    // A null value becomes the text " - " after the separator, so the item value
                    // still has both parts.
                    if (cell.CellValue != null)
                    {
                        bodyCellItem.value = cell.CellType + ";" + cell.CellValue.ToString();
                    }
                    else
                    {
                        bodyCellItem.value = cell.CellType + "; - ";
                    }
                        
                    
                    ajaxMessageItemList.Add(bodyCellItem);
                }
            }

            AjaxMessageItem footRowItem;
            AjaxMessageItem footCellItem;

            foreach (ReportRow row in report.TFoot)
            {
                footRowItem = new AjaxMessageItem();
                footRowItem.name = "tfoot;tr";
                footRowItem.value = string.Empty;
                ajaxMessageItemList.Add(footRowItem);
                foreach (ReportCell cell in row.Cells)
                {
                    footCellItem = new AjaxMessageItem();
                    footCellItem.name = "tfoot;td";
                    // Footer cells follow the same null rule as body cells.
                    if (cell.CellValue != null)
                    {
                        footCellItem.value = cell.CellType + ";" + cell.CellValue.ToString();
                    }
                    else
                    {
                        footCellItem.value = cell.CellType + "; - ";
                    }
                    
                    ajaxMessageItemList.Add(footCellItem);
                }
            }

            return ajaxMessageItemList;
        }
    }
}
