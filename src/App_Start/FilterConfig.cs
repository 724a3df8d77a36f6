/*
 * Registers HandleErrorAttribute globally, so unhandled MVC action exceptions can render the Error
 * view.
 */
using System.Web.Mvc;

namespace MzServiceTicker
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
