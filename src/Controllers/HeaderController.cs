/*
 * Builds the model for the header partial view. The username, enterprise name and admin flag come
 * from the session, and the navigation menu is built for the session's current module. With a
 * screen key, the header shows that screen's breadcrumb, title and name as SessionControl resolves
 * them. Without one, it shows a single Home breadcrumb and localized home titles.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

using MzCommon.ApplicationContext;
using MzCommon.MessageHandler;
using MzServiceTicker.Infrastructure.Session;
using MzServiceTicker.ViewModels;
using MzServiceTicker.Infrastructure.NavigationMenu;

using APPLICATION_CONTEXT = MzCommon.ApplicationContext.ApplicationContextHelper;

namespace MzServiceTicker.Controllers
{
    public class HeaderController : BaseController
    {
        public ActionResult Index(string screenKey)
        {
            // With no valid session the action returns null, which MVC renders as an empty result,
            // so no header markup is produced.
            if (!SessionControl.IsValid()) return null;

            HeaderViewModel hvm = new HeaderViewModel();
            hvm.Username = SessionControl.GetUsername();
            hvm.IsAdminSession = SessionControl.IsAdminSession();
            hvm.EnterpriseName = SessionControl.GetEnterpriseName();
            // NavMenu looks this module key up in the session's screen tree; an unknown key yields
            // an empty menu rather than an error.
            hvm.NavigationMenu = new NavMenu(SessionControl.GetCurrentModule());

            if (screenKey != null && !string.IsNullOrEmpty(screenKey))
            {
                Infrastructure.ApplicationScreens.Screen screen;
                List<Infrastructure.NavigationMenu.BreadCrumb> breadCrumb;
                // The code reads screen.Key right after this call, so the lookup must produce a
                // screen for every key the views pass in.
                SessionControl.GetScreenAndBreadCrumbByKey(screenKey, out screen, out breadCrumb);

                hvm.BreadCrumbList = breadCrumb;
                hvm.ScreenKey = screen.Key;
                hvm.ScreenTitle = screen.Title;
                hvm.ScreenName = screen.Name;
        
                return PartialView(hvm);
            }

            // This is the fallback for a missing or empty key: one breadcrumb named Home with an
            // empty screen key, and titles taken from the message resources.
            hvm.BreadCrumbList = new List<Infrastructure.NavigationMenu.BreadCrumb>();
            hvm.BreadCrumbList.Add(new Infrastructure.NavigationMenu.BreadCrumb("Home", ""));
            hvm.ScreenKey = screenKey;
            hvm.ScreenTitle = MessageGetter.GetMessage("Screen.Home.ScreenTitle");
            hvm.ScreenName = MessageGetter.GetMessage("Screen.Home.ScreenName");

            return PartialView(hvm);
        }
    }
}
