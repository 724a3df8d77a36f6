/*
 * Serves a JSON list of dropdown options for the users of one enterprise. It gets every user from
 * the business layer and keeps only those whose enterprise id matches.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

using MzServiceTickerBusiness;
using MzServiceTicker.Infrastructure;
using MzServiceTicker.Infrastructure.ApplicationScreens;
using MzServiceTicker.Infrastructure.Session;
using MzServiceTickerModel;
using MzCommon.MessageHandler;
using MzCommon.ExceptionHandler;
using MzDataAccess;
using MzAlmChecker;

namespace MzServiceTicker.Controllers
{
    public class DropDownController : BaseController
    {
        public ActionResult GetUsersByEnterprise(int? enterpriseId)
        {
            UserManager usersMgr = new UserManager();
            // Every user is loaded and filtered in memory, so the cost grows with the total user
            // count, not with the size of the requested enterprise.
            List<User> users = usersMgr.List();

            List<SelectListItem> res = new List<SelectListItem>();
            SelectListItem item;
            foreach (var user in users)
            {
                // The comparison uses lifted nullable equality, so a null enterpriseId never
                // matches a user whose EnterpriseId has a value.
                if (user.EnterpriseId == enterpriseId)
                {
                    item = new SelectListItem();
                    item.Text = user.Username;
                    item.Value = user.Id.ToString();
                    res.Add(item);
                }
            }

            // In ASP.NET MVC, Json without JsonRequestBehavior.AllowGet rejects GET requests by
            // default, so callers must POST to this action.
            return Json(res);
        }
    }
}
