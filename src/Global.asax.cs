/*
 * Starts the web application. It registers areas, Web API configuration, global filters and
 * routes, then initializes the shared application context with the application name, its physical
 * root and further arguments. Next it initializes the persistence facade and sets the application
 * user.
 */
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

using MzCommon.ApplicationContext;
using MzCommon.PersistanceHandler;

using APPLICATION_CONTEXT = MzCommon.ApplicationContext.ApplicationContextHelper;
using PERSISTANCE_FACADE = MzCommon.PersistanceHandler.PersistanceHandlerHelper;

namespace MzServiceTicker
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            WebApiConfig.Register(GlobalConfiguration.Configuration);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);

            //initialize facades
            string physicalAppPath = Server.MapPath("~");

            // Loader and HomeController.About build file paths from the application path, name and
            // language read from this context, so it has to be set up before any request uses
            // them.
            APPLICATION_CONTEXT.Initializer("MzServiceTicker", physicalAppPath, 1, 0, 0, true);

            PERSISTANCE_FACADE.Initializer();

            APPLICATION_CONTEXT.SetApplicationUser("MzServiceTicker");
        }
    }
}
