/*
 * Screen model for a user account. It holds identity and contact data, three role flags, logon and
 * password state, the owning enterprise, two password entry fields and audit text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

// Usuario
namespace MzServiceTicker.DataViewModels
{
    public class UserViewModel
    {
        public int Id { get; set; }

        public string Username { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Email { get; set; }

        public string PhoneNumber1 { get; set; }

        public string PhoneNumber2 { get; set; }

        /// <summary>
        /// IsAdmin, IsTicketAdmin and IsTicketWorker are separate booleans, so any combination of
        /// them can be set.
        /// </summary>
        public bool IsAdmin { get; set; }

        public bool IsTicketAdmin { get; set; }        
        
        public bool IsTicketWorker { get; set; }

        /// <summary>
        /// LastLogon and LastPasswordChange are nullable, so a user with no recorded logon or
        /// password change holds null.
        /// </summary>
        public DateTime? LastLogon { get; set; }

        public DateTime? LastPasswordChange { get; set; }

        public bool PasswordExpired { get; set; }

        public bool Enabled { get; set; }

        public int EnterpriseId { get; set; }

        /// <summary>
        /// Password and PasswordConfirmation carry the two password entries typed on the form.
        /// </summary>
        public string Password { get; set; }
        public string PasswordConfirmation { get; set; }

        public string TrackingString { get; set; }
    }
}
