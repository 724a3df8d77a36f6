namespace MzServiceTicker.Controllers
{
    using System;
    using System.Web;
    using System.Web.Mvc;
    using MzServiceTicker.Infrastructure.Session;
    using MzCommon.ExceptionHandler;

    /// <summary>
    /// Base Controller heritage, in this class should be placed the logic/actions generic for all controllers
    /// </summary>
    public class BaseController : Controller
    {
        /// <summary>
        /// Everytime before execute an action in a controller this function should be called for upstanding common logic in all controllers
        /// </summary>
        /// <param name="filterContext"></param>
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            try
            {
                string actionName = filterContext.ActionDescriptor.ActionName;
                string controllerName = filterContext.ActionDescriptor.ControllerDescriptor.ControllerName;

                // Nestas action check session for other reasons
                if (controllerName != "Home" && controllerName != "Header" && actionName != "InvalidSession")
                {
                    // Home and Header controllers and the InvalidSession action are exempt.
                    // Elsewhere a failed check drops the stored Session object and abandons the
                    // ASP.NET session. Setting Result makes MVC run the redirect instead of the
                    // action.
                    if (!SessionControl.ValidateSession())
                    {
                        SessionControl.EndSession();
                        this.Session.Abandon();
                        filterContext.Result = this.RedirectToAction("InvalidSession", "AppHome");
                    }
                }

                base.OnActionExecuting(filterContext);
            }
            catch (Exception ex)
            {
                // **** Apply redirect to the ExceptionError
                string formattedString = ExceptionMessageParser.GetFormattedString(ex);

                // Log the error
                MzServiceTicker.Infrastructure.ApplicationLog.ErrorLog(formattedString, 0);

                // Any failure here, session validation included, redirects to AppHome.Exception
                // with the formatted text as a route value.
                filterContext.Result = this.RedirectToAction("Exception", "AppHome", new { exceptionMessage = formattedString });
            }
        }
    }
}
