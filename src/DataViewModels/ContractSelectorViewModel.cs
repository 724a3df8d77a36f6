/*
 * Model for a contract dropdown: the options to show and the chosen contract id, which is null
 * when nothing is selected.
 */
using System.Web.Mvc;
using System.Collections.Generic;
using System.Web;

namespace MzServiceTicker.DataViewModels
{
    public class ContractSelectorViewModel
    {
        public int? idSelectedContract { get; set; }

        #region Combo Descriptor
        public IEnumerable<SelectListItem> Contracts { get; set; }

        #endregion
    }
}
