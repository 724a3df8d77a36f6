/*
 * Filter criteria and dropdown options for a ticket list. Contract, user and status ids are
 * nullable, with null meaning no choice. Code, a date range, priority and customer branch complete
 * the criteria.
 */
using System;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Web;

namespace MzServiceTicker.DataViewModels
{
    public class TicketFilterSelectorViewModel
    {
        public int? filterContractId { get; set; }
        public int? filterUserId { get; set; }
        public int? filterStatusId { get; set; }
        public string filterCode { get; set; }
        /// <summary>
        /// The dates are non-nullable, so an unset filter date holds DateTime.MinValue, not null.
        /// </summary>
        public DateTime filterStartDate { get; set; }
        public DateTime filterEndDate { get; set; }
        /// <summary>
        /// Priority is a string here, while TicketViewModel.Priority is an int.
        /// </summary>
        public string filterPriority { get; set; }
        public string filterCustomerBranch { get; set; }
        

        #region Combo Descriptor
        public IEnumerable<SelectListItem> Contracts { get; set; }
        public IEnumerable<SelectListItem> Users { get; set; }
        public IEnumerable<SelectListItem> Statuses { get; set; }


        #endregion
    }
}
