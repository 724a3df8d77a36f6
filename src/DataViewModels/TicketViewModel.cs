/*
 * Screen model for a service ticket. It holds the code, priority, status, customer branch,
 * description, comments and four timestamps. It also carries the assigned user and contract with
 * their display texts, and the option lists for choosing them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace MzServiceTicker.DataViewModels
{
    public class TicketViewModel
    {
        #region Combo Descriptor
        /// <summary>
        /// These lists are the options for choosing ContractId and UserId below.
        /// </summary>
        public List<SelectListItem> Contracts { get; set; }
        public List<SelectListItem> Users { get; set; }
        #endregion

        public int Id { get; set; }

        public string Code { get; set; }

        public int Priority { get; set; }

        /// <summary>
        /// Status uses the model layer's Ticket.StatusType enum directly instead of a plain number.
        /// </summary>
        public MzServiceTickerModel.Ticket.StatusType Status { get; set; }

        public string CustomerBranch { get; set; }
        public string CustomerBranchName { get; set; }

        public string TicketDescription { get; set; }
        public DateTime TicketOpenDateTime { get; set; }
        public DateTime TicketDueDateTime { get; set; }
        public DateTime ServiceStartDateTime { get; set; }
        public DateTime ServiceEndDateTime { get; set; }

        /// <summary>
        /// MultilineText makes MVC's editor templates render this property as a text area; the same
        /// holds for ServiceComments.
        /// </summary>
        [DataType(DataType.MultilineText)]
        public string TicketComments { get; set; }

        [DataType(DataType.MultilineText)]
        public string ServiceComments { get; set; }

        /// <summary>
        /// UserId and ContractId are nullable, so a ticket may have no user or contract selected.
        /// Username and ContractCode are the matching display texts.
        /// </summary>
        public int? UserId { get; set; }
        public int? ContractId { get; set; }

        public string Username { get; set; }
        public string ContractCode { get; set; }

        public string TrackingString { get; set; }
    }
}
