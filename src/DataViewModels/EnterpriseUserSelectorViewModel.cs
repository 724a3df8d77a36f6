/*
 * Model for an enterprise dropdown paired with a user dropdown, each with options and a nullable
 * selected id. DropDownController.GetUsersByEnterprise returns user options of this same
 * SelectListItem shape.
 */
using System.Web.Mvc;
using System.Collections.Generic;
using System.Web;

namespace MzServiceTicker.DataViewModels
{
    public class EnterpriseUserSelectorViewModel
    {
        public int? idSelectedEnterprise { get; set; }
        public int? idSelectedUser { get; set; }

        #region Combo Descriptor
        public IEnumerable<SelectListItem> Enterprises { get; set; }
        public IEnumerable<SelectListItem> Users { get; set; }

        #endregion
    }
}
