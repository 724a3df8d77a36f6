using System;

namespace MzServiceTickerModel
{
    /// <summary>
    /// Base of the entities that keep who created and who last changed them (TrackingString reads these).
    /// </summary>
    public abstract class TrackedObject
    {
        public int Id { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string LastChangedBy { get; set; }
        public DateTime LastChangeDateTime { get; set; }
    }
}
