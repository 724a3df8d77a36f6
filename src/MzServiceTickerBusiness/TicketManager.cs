using MzServiceTickerModel;

namespace MzServiceTickerBusiness
{
    /// <summary>
    /// A ticket carries the enterprise of its contract, set here whenever the ticket is written.
    /// </summary>
    public class TicketManager : BaseManager<Ticket>
    {
        public override void Create(Ticket obj, string username)
        {
            obj.EnterpriseId = new ContractManager().GetById(obj.ContractId).EnterpriseId;
            base.Create(obj, username);
        }

        public override void Update(int id, Ticket obj, bool force = false)
        {
            obj.EnterpriseId = new ContractManager().GetById(obj.ContractId).EnterpriseId;
            base.Update(id, obj, force);
        }
    }
}
