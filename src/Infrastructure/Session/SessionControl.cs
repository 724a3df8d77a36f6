/*
 * Keeps one Session object per ASP.NET user session under the key "Session" and exposes it through
 * static helpers. AuthenticateUser clears the slot, checks the credentials, stores a new Session
 * and fills its enterprise and user fields. ValidateSession then rejects requests once 15 minutes
 * pass without access, and otherwise pushes the last-access time forward. When the slot is empty,
 * the getters fall back to a sentinel (-1, an empty string, false or null) instead of throwing.
 * The screen lookups are the exception, because they assume a session exists.
 */
using System;
using System.Collections.Generic;
using System.Web;

using MzCommon.ApplicationContext;
using MzCommon.MessageHandler;

using MzServiceTicker.Infrastructure.ApplicationScreens;
using MzServiceTicker.Infrastructure.NavigationMenu;

using MzServiceTickerBusiness;
using MzServiceTickerModel;

namespace MzServiceTicker.Infrastructure.Session
{
    public static class SessionControl
    {
        #region "Validating"

        /// <summary>
        /// Returns true only for a stored, unexpired, authenticated session; each successful call
        /// counts as an access and restarts the 15-minute window.
        /// </summary>
        public static bool ValidateSession()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return false;
            }

            if (!IsValid())
            {
                return false;
            }

            // Runs only after the checks pass, so a late request does not revive an expired
            // session.
            UpdateLastAccessDateTime();

            return true;
        }

        #endregion

        #region "Authenticate User"

        /// <summary>
        /// On success the out message is the one from UserManager.Authenticate; on failure it is
        /// replaced by an error text looked up by key.
        /// </summary>
        public static bool AuthenticateUser(string username, string password, out string message)
        {
            // Clears any previous login first, so a failed attempt leaves the user with no session
            // at all.
            EndSession();

            var userManager = new UserManager();
            User logonUser = userManager.Authenticate(username, password, out message);

            if (logonUser == null)
            {
                message = MessageGetter.GetErrorMessage("UserNotFound");
                return false;
            }

            var session = new Session();
            // Must be stored before LoadSessionEnterpriseData, which reads the session back from
            // this slot and does nothing when the slot is empty.
            HttpContext.Current.Session["Session"] = session;

            var enterpriseManager = new EnterpriseManager();
            Enterprise enterprise = enterpriseManager.GetById(logonUser.EnterpriseId);

            // When this check fails, the new Session stays stored but Authenticated is still
            // false, so IsValid rejects it.
            if (enterprise == null)
            {
                message = MessageGetter.GetErrorMessage("EnterpriseNotFound");
                return false;
            }

            LoadSessionEnterpriseData(enterprise);

            session.Username = logonUser.Username;
            session.UserId = logonUser.Id;
            session.Name = logonUser.Name;
            session.Admin = logonUser.IsAdmin;
            session.TicketAdmin = logonUser.IsTicketAdmin;
            session.TicketWorker = logonUser.IsTicketWorker;
            session.Authenticated = true;
            // Both times start equal, so the 15-minute expiry counts from the login.
            session.SessionLoginDateTime = DateTime.Now;
            session.SessionLastAccessDateTime = DateTime.Now;

            ApplicationContextHelper.SetApplicationUser(logonUser.Username);
            // Every login starts in the "User" module; SetCurrentModule changes it later.
            session.CurrentModule = "User";

            ApplicationLog.LoginLog("Login de usuário: " + logonUser.Username);

            return true;
        }

        /// <summary>
        /// Copies the enterprise fields into the current session; the enterprise argument must not
        /// be null when a session exists.
        /// </summary>
        public static void LoadSessionEnterpriseData(Enterprise enterprise)
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return;
            }

            userSession.EnterpriseId = enterprise.Id;
            userSession.EnterpriseEIN = enterprise.EIN;
            userSession.EnterpriseName = enterprise.Name;
            userSession.EnterpriseDescription = enterprise.Description;
            userSession.EnterpriseEnabled = enterprise.Enabled;
        }

        #endregion

        #region "User Session Infor"

        public static bool IsAdminSession()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return false;
            }

            return userSession.Admin;
        }

        public static bool IsTicketAdminSession()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return false;
            }

            return userSession.TicketAdmin;
        }

        public static bool IsTicketWorkerSession()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return false;
            }

            return userSession.TicketWorker;
        }

        public static void UpdateLastAccessDateTime()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return;
            }

            userSession.SessionLastAccessDateTime = DateTime.Now;
        }

        /// <summary>
        /// Expiry is checked before authentication; both checks fail when no session is stored.
        /// </summary>
        public static bool IsValid()
        {
            if (IsSessionExpired())
            {
                return false;
            }

            if (!IsAuthenticated())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing session counts as expired. So does a fresh Session whose
        /// SessionLastAccessDateTime is still default(DateTime), since the gap from that value is
        /// far over 15 minutes.
        /// </summary>
        private static bool IsSessionExpired()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return true;
            }

            // Session life is 15 minutes
            TimeSpan timeSpan = DateTime.Now - userSession.SessionLastAccessDateTime;
            TimeSpan expireSpanTime = new TimeSpan(0, 15, 0);

            // The comparison is strictly greater: with a last access at 10:00, a request at
            // 10:15:00 is still valid, while one at 10:15:01 is expired.
            if (timeSpan > expireSpanTime)
            {
                return true;
            }

            return false;
        }

        public static string GetUsername()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return String.Empty;
            }

            return userSession.Username;
        }

        /// <summary>
        /// Returns -1, the same value a new Session holds, when no session is stored.
        /// </summary>
        public static int GetUserId()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return -1;
            }

            return userSession.UserId;
        }

        public static string GetEnterpriseName()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return String.Empty;
            }

            return userSession.EnterpriseName;
        }

        public static int GetEnterpriseId()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return -1;
            }

            return userSession.EnterpriseId;
        }

        private static bool IsAuthenticated()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return false;
            }

            return userSession.Authenticated;
        }

        #endregion

        /// <summary>
        /// After this, every getter returns its sentinel and ValidateSession returns false.
        /// </summary>
        public static void EndSession()
        {
            HttpContext.Current.Session["Session"] = null;
        }

        public static void ChangeApplicationLanguage(string newLanguageCode)
        {
            // The language change comes first, so the AppScreens rebuilt below is created under
            // the new language.
            ApplicationContextHelper.ChangeApplicationLanguage(newLanguageCode);

            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return;
            }

            // We need to refresh available screens with new language
            userSession.AvailableScreens = new AppScreens();
        }

        #region "Current Module"

        /// <summary>
        /// Returns null, not an empty string, when no session is stored.
        /// </summary>
        public static string GetCurrentModule()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return null;
            }

            return userSession.CurrentModule;
        }

        public static void SetCurrentModule(string moduleName)
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return;
            }

            userSession.CurrentModule = moduleName;
        }

        #endregion

        #region Available Screens

        /// <summary>
        /// Returns null when no session is stored; the two lookups below do not check for this.
        /// </summary>
        public static AppScreens GetAvailableScreens()
        {
            Session userSession = (Session)HttpContext.Current.Session["Session"];

            if (userSession == null)
            {
                return null;
            }

            return userSession.AvailableScreens;
        }

        /// <summary>
        /// Searches modules, then groups, then screens in order, and returns the first screen whose
        /// Key matches, or null if none does.
        /// </summary>
        public static Screen GetScreenByKey(string key)
        {
            AppScreens availableScreens = GetAvailableScreens();

            foreach (Module module in availableScreens.Modules)
            {
                foreach (Group group in module.Groups)
                {
                    foreach (Screen screen in group.Screens)
                    {
                        if (screen.Key == key)
                        {
                            return screen;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike GetScreenByKey, this does not stop at the first match: each match adds a group
        /// crumb and a screen crumb, and returnScreen ends as the last match. A key found once in
        /// group G yields [G, screen]; an unknown key yields a null screen and an empty list.
        /// </summary>
        public static void GetScreenAndBreadCrumbByKey(string key, out Screen returnScreen, out List<BreadCrumb> returnBreadCrumb)
        {
            returnScreen = null;
            returnBreadCrumb = new List<BreadCrumb>();

            AppScreens availableScreens = GetAvailableScreens();

            foreach (Module module in availableScreens.Modules)
            {
                foreach (Group group in module.Groups)
                {
                    foreach (Screen screen in group.Screens)
                    {
                        if (screen.Key == key)
                        {
                            returnScreen = screen;

                            var screenCrumb = new BreadCrumb(screen.Name, screen.Key);
                            var groupCrumb = new BreadCrumb(group.Name, group.Key);

                            // The group crumb goes first, so the list reads from the outer level
                            // to the inner one.
                            returnBreadCrumb.Add(groupCrumb);
                            returnBreadCrumb.Add(screenCrumb);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
