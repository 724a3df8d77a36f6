/*
 * Renders the default view for its route with no model; unlike the other controllers, it derives
 * from Controller rather than BaseController.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace MzServiceTicker.Controllers
{
    public class UserTrackPerAssetTrackPerAssetController : Controller
    {
        // GET: /UserTrackPerAssetTrackPerAsset/

        public ActionResult Index()
        {
            return View();
        }

    }
}
