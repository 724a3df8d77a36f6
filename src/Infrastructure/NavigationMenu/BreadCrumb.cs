/*
 * Holds one breadcrumb step: the text shown and the screen key it links to; HeaderController uses
 * an empty key for Home.
 */
namespace MzServiceTicker.Infrastructure.NavigationMenu
{
    public class BreadCrumb
    {
        public string Name { get;  set; }
        public string ScreenKey { get; set; }

        public BreadCrumb(string name, string screenKey)
        {
            this.Name = name;
            this.ScreenKey = screenKey;
        }
    }
}
