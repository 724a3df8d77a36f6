/*
 * An enterprise row with audit fields from TrackedObject. BaseManager stores Enabled as 1 or 0.
 */
namespace MzServiceTickerModel
{
    public class Enterprise : TrackedObject
    {
        public string EIN { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
    }
}
