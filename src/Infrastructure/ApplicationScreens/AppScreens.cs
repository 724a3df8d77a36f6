/*
 * Defines the navigation tree: modules hold groups, and groups hold screens. When each node is
 * constructed, it looks up its display name, plus a title for screens, in the current language's
 * navigation resource file through Loader. AppScreens builds a fixed tree of three modules,
 * System, Admin and User, in that order. NavMenu reads the tree through SessionControl to build
 * the menu of one module.
 */
using System.Collections.Generic;

namespace MzServiceTicker.Infrastructure.ApplicationScreens
{
    public class AppScreens
    {
        public List<Module> Modules { get; set; }

        public AppScreens()
        {
            // Building this tree reads the navigation resource file 28 times: once per module (3),
            // once per group (7) and twice per screen (9 screens, name and title). The texts
            // follow the language current at that moment.
            this.Modules = new List<Module>();

            Module module;
            Group group;

            // Both flags stay false, so every screen in this tree has IsTicketAdmin and
            // IsTicketWorker set to false.
            bool isTicketAdmin = false;
            bool isTicketWorker = false;

            #region FUNCIONES del SISTEMA
            // Keys are hierarchical, and lookups append .Name or .Title: this module's name is
            // read under System.Name, and the change-password screen's title under
            // System.Tools.ChangePassword.Title.
            module = new Module("System"); //css Icons

            group = new Group("System.Tools");
            group.Screens.Add(Loader.LoadScreenFromResourceFile("System.Tools.ChangePassword", isTicketAdmin, isTicketWorker));
            module.Groups.Add(group);

            Modules.Add(module);
            #endregion

            #region FUNCIONES de ADMINISTRACION
            module = new Module("Admin");
            group = new Group("Admin.Enterprises");
            group.Screens.Add(Loader.LoadScreenFromResourceFile("Admin.Enterprises.Enterprises", isTicketAdmin, isTicketWorker));
            module.Groups.Add(group);

            group = new Group("Admin.Users");
            group.Screens.Add(Loader.LoadScreenFromResourceFile("Admin.Users.Users", isTicketAdmin, isTicketWorker));
            module.Groups.Add(group);

            group = new Group("Admin.Contracts");
            group.Screens.Add(Loader.LoadScreenFromResourceFile("Admin.Contracts.Contracts", isTicketAdmin, isTicketWorker));
            module.Groups.Add(group);

            group = new Group("Admin.UserContracts");
            group.Screens.Add(Loader.LoadScreenFromResourceFile("Admin.UserContracts.UserContracts", isTicketAdmin, isTicketWorker));
            module.Groups.Add(group);

            // Logs is the only group with several screens, and NavMenu adds them as sub-items in
            // this order.
            group = new Group("Admin.Logs");
            group.Screens.Add(Loader.LoadScreenFromResourceFile("Admin.Logs.SystemLogs", isTicketAdmin, isTicketWorker));
            group.Screens.Add(Loader.LoadScreenFromResourceFile("Admin.Logs.AuditLogs", isTicketAdmin, isTicketWorker));
            group.Screens.Add(Loader.LoadScreenFromResourceFile("Admin.Logs.LoginHistory", isTicketAdmin, isTicketWorker));
            module.Groups.Add(group);

            Modules.Add(module);
            #endregion

            #region FUNCIONES OPERATIVAS de USUARIO
            module = new Module("User");

            group = new Group("User.TrackPerAsset");
            group.Screens.Add(Loader.LoadScreenFromResourceFile("User.TrackPerAsset.TrackPerAsset", isTicketAdmin, isTicketWorker));
            module.Groups.Add(group);

            Modules.Add(module);
            #endregion
        }
    }

    public class Module
    {
        /// <summary>
        /// Key is the value NavMenu matches against the session's current module key.
        /// </summary>
        public string Key { get; set; }
        public string Name { get; set; }

        public List<Group> Groups { get; set; }

        public Module(string key)
        {
            this.Key = key;
            this.Groups = new List<Group>();
            this.Name = Loader.LoadMessageFromNavigationResourceFile(key + ".Name");
        }
    }

    public class Group
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public List<Screen> Screens { get; set; }

        public Group(string key)
        {
            this.Key = key;
            // A key with no matching line gets an empty Name, and NavMenu throws for a group with
            // an empty name.
            this.Name = Loader.LoadMessageFromNavigationResourceFile(key + ".Name");
            this.Screens = new List<Screen>();
        }
    }

    public class Screen
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }

        public bool IsTicketAdmin { get; set; }
        public bool IsTicketWorker { get; set; }

        public ScreenFormLayout Layout { get; set; }

        public Screen(string key, bool isTicketAdmin, bool isTicketWorker)
        {
            this.Key = key;
            // Name and Title are looked up separately; NavMenu throws on an empty Name but accepts
            // an empty Title.
            this.Name = Loader.LoadMessageFromNavigationResourceFile(key + ".Name");
            this.Title = Loader.LoadMessageFromNavigationResourceFile(key + ".Title");
            this.IsTicketAdmin = isTicketAdmin;
            this.IsTicketWorker = isTicketWorker;
            // Each screen gets a new layout whose Rows list stays null until something assigns it.
            this.Layout = new ScreenFormLayout();
        }
    }
}
