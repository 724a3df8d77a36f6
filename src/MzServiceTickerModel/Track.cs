using System;

namespace MzServiceTickerModel
{
    /// <summary>
    /// One read of an RFID tag at a collection point, written by the RFID readers (not by this program).
    /// </summary>
    public class Track
    {
        public int Id { get; set; }
        public DateTime TrackDateTime { get; set; }
        public string RfidTagSerial { get; set; }
        public int TrackedAssetId { get; set; }
        public int RfidCollPointId { get; set; }
    }
}
