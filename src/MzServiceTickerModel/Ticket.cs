using System;

namespace MzServiceTickerModel
{
    public class Ticket : TrackedObject
    {
        /// <summary>
        /// The life of a ticket; the status filter lists them by position.
        /// </summary>
        public enum StatusType
        {
            Opened,
            InService,
            Closed
        }

        public string Code { get; set; }
        public int Priority { get; set; }
        public StatusType Status { get; set; }
        public string CustomerBranch { get; set; }
        public string CustomerBranchName { get; set; }
        public string TicketDescription { get; set; }
        public DateTime TicketOpenDateTime { get; set; }
        public DateTime TicketDueDateTime { get; set; }
        public DateTime ServiceStartDateTime { get; set; }
        public DateTime ServiceEndDateTime { get; set; }
        public string TicketComments { get; set; }
        public string ServiceComments { get; set; }
        public int UserId { get; set; }
        public int ContractId { get; set; }

        /// <summary>
        /// The enterprise of the ticket's contract, set by TicketManager when the ticket is written.
        /// </summary>
        public int EnterpriseId { get; set; }
    }
}
