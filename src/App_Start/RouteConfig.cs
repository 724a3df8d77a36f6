/*
 * Sets up MVC URL routing: requests for .axd handlers bypass routing, one fixed URL maps to
 * AppHome, and everything else follows controller/action/id.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace MzServiceTicker
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // Screen System.Tools.ChangePassword is served by AppHome
            routes.MapRoute(
                name: "SystemToolsChangePassword",
                url: "SystemToolsChangePassword",
                defaults: new { controller = "AppHome", action = "ChangePassword" }
            );

            // Routes match in order, so the specific route above must stay before this catch-all.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
