/*
 * A link row that pairs one user with one contract by their ids.
 */
namespace MzServiceTickerModel
{
    public class UserContract : TrackedObject
    {
        public int UserId { get; set; }
        public int ContractId { get; set; }
    }
}
