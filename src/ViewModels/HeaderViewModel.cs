/*
 * Gathers what a page header shows: the user and admin flag, enterprise name, current screen
 * details, navigation menu, and breadcrumbs in the List<BreadCrumb> form that SessionControl
 * builds.
 */
using System.Collections.Generic;

using MzServiceTicker.Infrastructure.NavigationMenu;

namespace MzServiceTicker.ViewModels
{
    public class HeaderViewModel
    {
        public string Username { get; set; }
        public bool IsAdminSession { get; set; }
        public string EnterpriseName { get; set; }
        public string ScreenKey { get; set; }
        public string ScreenTitle { get; set; }
        public string ScreenName { get; set; }
        public NavMenu NavigationMenu { get; set; }
        public List<BreadCrumb> BreadCrumbList { get; set; }
    }
}
