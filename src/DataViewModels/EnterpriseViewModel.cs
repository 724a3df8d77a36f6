/*
 * Carries an enterprise's id, EIN, name, description and enabled flag, together with a
 * TrackingString value.
 */
namespace MzServiceTicker.DataViewModels
{
    public class EnterpriseViewModel
    {
        public int Id { get; set; }
        public string EIN { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }

        public string TrackingString { get; set; }
    }
}
