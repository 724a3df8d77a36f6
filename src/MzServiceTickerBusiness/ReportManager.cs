/*
 * Builds reports of Track reads from BaseManager<Track>.List and packs them into ReportData
 * tables, with labels taken from MessageGetter. The shared GetTrackReport filters on one key
 * column and a closed time range, orders the reads by time, and returns header, body and footer
 * rows. Each subclass fixes the title key and the key column, and exposes a typed GetReport.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using MzCommon.MessageHandler;
using MzDataAccess;
using MzServiceTickerBusiness.ReportData;
using MzServiceTickerModel;

namespace MzServiceTickerBusiness.ReportManager
{
    /// <summary>
    /// Report of the RFID reads (Track rows) of one key between two instants, in time order:
    /// a header row naming the columns, a row a read, a footer row with the count.
    /// </summary>
    public abstract class TrackReportManager
    {
        /// <summary>
        /// Message key of the report title. The key value is appended after it.
        /// </summary>
        private readonly string titleKey;
        /// <summary>
        /// The Track column that is matched against the key passed to GetTrackReport.
        /// </summary>
        private readonly string keyField;

        protected TrackReportManager(string titleKey, string keyField)
        {
            this.titleKey = titleKey;
            this.keyField = keyField;
        }

        protected ReportTable GetTrackReport(object key, DateTime startDateTime, DateTime endDateTime)
        {
            DataWhereFilter whereFilter = new DataWhereFilter();
            whereFilter.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, keyField, DataWhereFilter.DataWhereFilterOperator.Equals, key);
            // Both bounds are inclusive and are compared as text in BaseManager's date format, so
            // fractions of a second in the bounds are dropped. An end of 10:00:00.900 keeps reads
            // up to 10:00:00.
            whereFilter.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "TrackDateTime", DataWhereFilter.DataWhereFilterOperator.GreaterEqualThan, startDateTime);
            whereFilter.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "TrackDateTime", DataWhereFilter.DataWhereFilterOperator.LessEqualThan, endDateTime);
            DataOrderByFilter orderByFilter = new DataOrderByFilter();
            orderByFilter.AddFilterItem("TrackDateTime", DataOrderByFilter.DataOrderByFilterDirection.Ascending);

            // No paging arguments are passed, so every matching read is returned.
            List<Track> tracks = new BaseManager<Track>().List(whereFilter, null, orderByFilter);

            ReportTable report = new ReportTable();
            // The label text, a space, then the key; for example, the message text followed by "
            // 7" for collection point 7.
            report.Title = MessageGetter.GetMessage(titleKey) + " " + key;
            report.THead.Add(new ReportRow(
                new ReportCell("text", MessageGetter.GetMessage("Object.Track.TrackDateTime")),
                new ReportCell("text", MessageGetter.GetMessage("Object.Track.RfidTagSerial")),
                new ReportCell("text", MessageGetter.GetMessage("Object.Track.TrackedAssetId")),
                new ReportCell("text", MessageGetter.GetMessage("Object.Track.RfidCollPointId"))));

            // One body row per read, in ascending time order. The date cell holds text in the
            // sortable format, not a DateTime.
            foreach (Track track in tracks)
            {
                report.TBody.Add(new ReportRow(
                    new ReportCell("datetime", track.TrackDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                    new ReportCell("text", track.RfidTagSerial),
                    new ReportCell("number", track.TrackedAssetId),
                    new ReportCell("number", track.RfidCollPointId)));
            }

            // The footer count always equals the number of body rows.
            report.TFoot.Add(new ReportRow(
                new ReportCell("text", MessageGetter.GetMessage("Report.Total")),
                new ReportCell("number", tracks.Count)));

            return report;
        }
    }

    public class TrackPerRfidCollPointManager : TrackReportManager
    {
        /// <summary>
        /// Key column RfidCollPointId selects the reads at one collection point.
        /// </summary>
        public TrackPerRfidCollPointManager() : base("Report.TrackPerRfidCollPoint.Title", "RfidCollPointId")
        {
        }

        public ReportTable GetReport(int rfidCollPointId, DateTime startDateTime, DateTime endDateTime)
        {
            return GetTrackReport(rfidCollPointId, startDateTime, endDateTime);
        }
    }

    public class TrackPerTrackedAssetManager : TrackReportManager
    {
        /// <summary>
        /// Key column TrackedAssetId selects the reads of one asset.
        /// </summary>
        public TrackPerTrackedAssetManager() : base("Report.TrackPerTrackedAsset.Title", "TrackedAssetId")
        {
        }

        public ReportTable GetReport(int trackedAssetId, DateTime startDateTime, DateTime endDateTime)
        {
            return GetTrackReport(trackedAssetId, startDateTime, endDateTime);
        }
    }

    public class TrackPerRfidTagManager : TrackReportManager
    {
        /// <summary>
        /// Key column RfidTagSerial selects the reads of one tag, matched as text.
        /// </summary>
        public TrackPerRfidTagManager() : base("Report.TrackPerRfidTag.Title", "RfidTagSerial")
        {
        }

        public ReportTable GetReport(string rfidTagSerial, DateTime startDateTime, DateTime endDateTime)
        {
            return GetTrackReport(rfidTagSerial, startDateTime, endDateTime);
        }
    }
}
