/*
 * A contract row, linked to its enterprise by EnterpriseId. TicketManager copies that id onto each
 * ticket it writes.
 */
namespace MzServiceTickerModel
{
    public class Contract : TrackedObject
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public int EnterpriseId { get; set; }
    }
}
