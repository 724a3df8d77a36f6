/*
 * Builds the menu bar for one module from the session's screen tree. Each group becomes a menu
 * item, and each of its screens becomes a sub-item carrying key, name and title, in the tree's
 * order.
 */
using System.Collections.Generic;

using MzServiceTicker.Infrastructure.ApplicationScreens;
using MzServiceTicker.Infrastructure.Session;
using MzCommon.ExceptionHandler;

namespace MzServiceTicker.Infrastructure.NavigationMenu
{
    public class NavMenu
    {
        public List<NavMenuItem> MenuBar { get; set; }

        public NavMenu(string moduleKey)
        {
            this.MenuBar = new List<NavMenuItem>();

            AppScreens availableScreens = SessionControl.GetAvailableScreens();
            // A module key that is unknown or null leaves MenuBar empty instead of failing.
            Module currentModule = availableScreens.Modules.Find(record => record.Key == moduleKey);

            if (currentModule == null)
            {
                return;
            }

            foreach (Group group in currentModule.Groups)
            {
                // A group or screen with an empty key or name aborts the whole menu with an
                // MzException; a name missing from the navigation resource file causes this.
                if (string.IsNullOrEmpty(group.Key) || string.IsNullOrEmpty(group.Name))
                {
                    // The message joins key and name with a dot: key Admin.Users with an empty
                    // name gives "Empty key: Admin.Users.".
                    throw new MzException("Empty key: " + group.Key + "." + group.Name );
                }

                NavMenuItem navmi = new NavMenuItem(group.Key, group.Name);

                foreach (Screen screen in group.Screens)
                {
                    if (string.IsNullOrEmpty(screen.Key) || string.IsNullOrEmpty(screen.Name))
                    {
                        throw new MzException("Empty key: " + screen.Key + "." + screen.Name );
                    }

                    // Title is copied without a check, so an empty title is allowed here.
                    NavScreenItem navsi = new NavScreenItem(screen.Key, screen.Name, screen.Title);
                    navmi.NavScreens.Add(navsi);
                }

                this.MenuBar.Add(navmi);
            }
        }
    }

    public class NavMenuItem
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public List<NavScreenItem> NavScreens { get; set; }

        public NavMenuItem(string key, string name)
        {
            this.Key = key;
            this.Name = name;
            // NavScreens starts empty so NavMenu can add screens right after construction.
            this.NavScreens = new List<NavScreenItem>();
        }
    }

    public class NavScreenItem
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }

        public NavScreenItem(string key, string name, string title)
        {
            this.Key = key;
            this.Name = name;
            this.Title = title;
        }
    }
}
