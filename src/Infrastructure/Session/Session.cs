/*
 * Holds the per-user state kept in the ASP.NET session: the user's enterprise, identity, role
 * flags, login and last-access times, the screens available to them and the current module. The
 * constructor gives most fields a neutral value, so a new instance reads as logged out with no
 * enterprise.
 */
using System;

using MzServiceTicker.Infrastructure.ApplicationScreens;

namespace MzServiceTicker.Infrastructure.Session
{
    public class Session
    {
        // Enterprise
        public int EnterpriseId { get; set; }
        public string EnterpriseEIN { get; set; }
        public string EnterpriseName { get; set; }
        public string EnterpriseDescription { get; set; }
        public bool EnterpriseEnabled { get; set; }

        // User
        public bool Authenticated { get; set; }
        public string Username { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public bool Admin { get; set; }
        public bool TicketAdmin { get; set; }
        public bool TicketWorker { get; set; }

        // Session Info
        public DateTime SessionLoginDateTime { get; set; }
        public DateTime SessionLastAccessDateTime { get; set; }

        // Screen Info
        public AppScreens AvailableScreens { get; set; }
        /// <summary>
        /// The constructor leaves CurrentModule null; SessionControl sets it to "User" at login.
        /// </summary>
        public string CurrentModule { get; set; }

        /// <summary>
        /// Ids start at -1 and strings start empty, matching the fallbacks SessionControl returns
        /// when no session is stored.
        /// </summary>
        public Session()
        {
            // Enterprise
            EnterpriseId = -1;
            EnterpriseEIN = String.Empty;
            EnterpriseName = String.Empty;
            EnterpriseDescription = String.Empty;
            EnterpriseEnabled = false;
            
            // User
            Authenticated = false;
            Username = String.Empty;
            UserId = -1;
            Name = String.Empty;
            Admin = false;
            TicketAdmin = false;
            TicketWorker = false;
            
            // Session Info
            SessionLoginDateTime = default(DateTime);
            // Last access stays at DateTime.MinValue until it is set, so SessionControl treats
            // this instance as expired.
            SessionLastAccessDateTime = default(DateTime);
            
            // Screen Info
            AvailableScreens = new AppScreens();
        }
    }
}
