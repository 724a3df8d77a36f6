/*
 * Model for an enterprise dropdown: the option list and the selected enterprise id, which is null
 * when nothing is chosen.
 */
using System.Web.Mvc;
using System.Collections.Generic;
using System.Web;
using MzServiceTickerModel;

namespace MzServiceTicker.DataViewModels
{
    public class EnterpriseSelectorViewModel
    {
        public int? idSelectedEnterprise { get; set; }

        #region Combo Descriptor
        public IEnumerable<SelectListItem> Enterprises { get; set; }

        #endregion
    }
}
