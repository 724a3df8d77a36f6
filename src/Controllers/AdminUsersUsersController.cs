/*
 * Administers user accounts for each enterprise through MVC actions. Index shows an enterprise
 * picker and IndexList renders the users of the chosen enterprise. Details, Create, Edit,
 * ChangePassword and Delete each pair a GET action, which fills a UserViewModel from a stored
 * User, with a POST action that validates the input and writes it back. Every POST that succeeds
 * writes an audit line and redirects to Index with the enterprise id taken from the posted model,
 * so the page returns to the same enterprise. A lookup that finds no user redirects to AppHome's
 * DeletedData action instead of failing.
 */
using MzAlmChecker;
using MzCommon.MessageHandler;
using MzDataAccess;
using MzServiceTicker.DataViewModels;
using MzServiceTicker.Infrastructure;
using MzServiceTicker.Infrastructure.BusinessObject;
using MzServiceTicker.Infrastructure.Session;
using MzServiceTickerBusiness;
using MzServiceTickerModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Web.Mvc;

namespace MzServiceTicker.Controllers
{
    /// <summary>
    /// Actions pair by name: the unattributed overload serves the form, and the [HttpPost] overload
    /// of the same name receives the submitted UserViewModel, bound from the form fields by name.
    /// </summary>
    public class AdminUsersUsersController : Controller
    {
        /// <summary>
        /// Both managers are created with the controller instance, and every data read and write in
        /// the actions goes through them.
        /// </summary>
        UserManager userManager = new UserManager();
        EnterpriseManager enterpriseManager = new EnterpriseManager();

        /// <summary>
        /// Lists every enterprise, sorted by name, as dropdown items whose Value is the enterprise
        /// Id as text. idSelectedEnterprise is null when the request carries none, and it carries
        /// the id back after a redirect from a POST action.
        /// </summary>
        public ActionResult Index(int? idSelectedEnterprise)
        {
            List<Enterprise> enterpriseList = enterpriseManager.List().OrderBy(record => record.Name).ToList();

            List<SelectListItem> enterprises = new List<SelectListItem>();
            SelectListItem selectListItem;
            foreach (var enterprise in enterpriseList)
            {
                selectListItem = new SelectListItem();
                selectListItem.Text = enterprise.Name;
                selectListItem.Value = enterprise.Id.ToString();
                enterprises.Add(selectListItem);
            }

            EnterpriseSelectorViewModel vm = new EnterpriseSelectorViewModel();
            vm.Enterprises = enterprises;
            vm.idSelectedEnterprise = idSelectedEnterprise;

            return View(vm);
        }

        /// <summary>
        /// Renders the partial user table for one enterprise. All users are read sorted by Username
        /// ascending and then filtered in memory, so the sort survives the filter. For example,
        /// users ana, bob and carl, where only ana and carl belong to enterprise 3, give the list
        /// ana, carl for idSelectedEnterprise 3.
        /// </summary>
        public ActionResult IndexList(int? idSelectedEnterprise)
        {
            // With no enterprise chosen the action returns null, which MVC turns into an empty
            // response, so no list is rendered.
            if (idSelectedEnterprise == null) return null;

            DataOrderByFilter orderByFilter = new DataOrderByFilter();
            orderByFilter.AddFilterItem("Username", DataOrderByFilter.DataOrderByFilterDirection.Ascending);

            List<User> userList = userManager.List(orderByFilter: orderByFilter);

            List<UserViewModel> vmUserList = new List<UserViewModel>();
            UserViewModel vm;
            foreach (var user in userList)
            { 
                //Filtro por empresa
                if (user.EnterpriseId == idSelectedEnterprise)
                {               
                    // Password fields are never copied into the view model, here or in any of the
                    // GET actions below.
                    vm = new UserViewModel();
                    vm.Id = user.Id;
                    vm.Username = user.Username;
                    vm.Name = user.Name;
                    vm.Description = user.Description;
                    vm.Email = user.Email;
                    vm.PhoneNumber1 = user.PhoneNumber1;
                    vm.PhoneNumber2 = user.PhoneNumber2;
                    vm.IsAdmin = user.IsAdmin;
                    vm.IsTicketAdmin = user.IsTicketAdmin;
                    vm.IsTicketWorker = user.IsTicketWorker;
                    vm.LastLogon = user.LastLogon;
                    vm.LastPasswordChange = user.LastPasswordChange;
                    vm.PasswordExpired = user.PasswordExpired;
                    vm.Enabled = user.Enabled;
                    vm.EnterpriseId = user.EnterpriseId;
                    vmUserList.Add(vm);                
                }            
            }

            return PartialView("IndexList", vmUserList);
        }

        /// <summary>
        /// Read-only view. Besides the field copy, it is the only action here that sets
        /// TrackingString, which is built from the stored User.
        /// </summary>
        public ActionResult Details(int id)
        {
            User user = userManager.GetById(id);

            // When GetById finds nothing, the browser is sent to AppHome's DeletedData page. The
            // same check guards Edit, ChangePassword and Delete.
            if(user == null)
            {
                return RedirectToAction("DeletedData","AppHome");
            }

            UserViewModel vm = new UserViewModel();
            vm.Id = user.Id;
            vm.Username = user.Username;
            vm.Name = user.Name;
            vm.Description = user.Description;
            vm.Email = user.Email;
            vm.PhoneNumber1 = user.PhoneNumber1;
            vm.PhoneNumber2 = user.PhoneNumber2;
            vm.IsAdmin = user.IsAdmin;
            vm.IsTicketAdmin = user.IsTicketAdmin;
            vm.IsTicketWorker = user.IsTicketWorker;
            vm.LastLogon = user.LastLogon;
            vm.LastPasswordChange = user.LastPasswordChange;
            vm.PasswordExpired = user.PasswordExpired;
            vm.Enabled = user.Enabled;
            vm.EnterpriseId = user.EnterpriseId;
            vm.TrackingString = TrackingString.GetObjectTrackingString(user);

            return View(vm);
        }

        /// <summary>
        /// Starts an empty form whose only preset value is EnterpriseId, so the new user belongs to
        /// the enterprise that was selected in Index.
        /// </summary>
        public ActionResult Create(int idSelectedEnterprise)
        {
            UserViewModel vm = new UserViewModel();
            vm.EnterpriseId = idSelectedEnterprise;

            return View(vm);
        }

        /// <summary>
        /// Validates a new account, rejects duplicate usernames, stores the password in the form
        /// returned by GetCodedPassword and writes an audit entry for the creation.
        /// </summary>
        [HttpPost]
        public ActionResult Create(UserViewModel vm)
        {
            // Unfilled form fields can arrive as null. Replacing them with empty strings lets the
            // Length and Contains checks below run without a NullReferenceException, and an empty
            // Username or Password then fails its minimum-length check.
            if(vm.Username == null)
            {
                vm.Username = string.Empty;
            }
            if (vm.Name == null)
            {
                vm.Name = string.Empty;
            }
            if (vm.Description == null)
            {
                vm.Description = string.Empty;
            }
            if (vm.Email == null)
            {
                vm.Email = string.Empty;
            }
            if (vm.PhoneNumber1 == null)
            {
                vm.PhoneNumber1 = string.Empty;
            }
            if (vm.PhoneNumber2 == null)
            {
                vm.PhoneNumber2 = string.Empty;
            }
            if (vm.Password == null)
            {
                vm.Password = string.Empty;
            }
            if (vm.PasswordConfirmation == null)
            {
                vm.PasswordConfirmation = string.Empty;
            }

            // Checks run in a fixed order, and the first failure returns the form with only that
            // one error. For example, Username "a b" fails on the space before its length is
            // tested, while "abc" (length 3) passes the space and 32-character checks but fails
            // the 4-character minimum. Name has no length limit.
            if(vm.Username.Contains(" "))
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Username") + ":" + MessageGetter.GetMessage("Object.ContainSpaces"));
                return View(vm);
            }
            if (vm.Username.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Username") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            if (vm.Username.Length < 4)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Username") + ":" + MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }
            if (vm.Description.Length > 256)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Description") + ":" + MessageGetter.GetMessage("Object.MaxLenght256"));
                return View(vm);
            }
            if (vm.Email.Length > 256)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Email") + ":" + MessageGetter.GetMessage("Object.MaxLenght256"));
                return View(vm);
            }
            if (vm.PhoneNumber1.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.PhoneNumber1") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            if (vm.PhoneNumber2.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.PhoneNumber2") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            // Password needs at least 4 characters and must equal PasswordConfirmation exactly.
            // For example, "abcd" with the confirmation "abcD" passes the length test and then
            // fails the match.
            if (vm.Password.Length < 4)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Password") + ":" + MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }
            if (vm.Password != vm.PasswordConfirmation)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Password") + ":" + MessageGetter.GetMessage("Object.Password.NotMatch"));
                return View(vm);
            }

            // The duplicate check loads every user across all enterprises and compares Username
            // with ==, an ordinal case-sensitive comparison, so "Admin" and "admin" count as
            // different names.
            var userList = userManager.List();

            if (userList.Any(record => record.Username == vm.Username))
            {
                ModelState.AddModelError("", MessageGetter.GetErrorMessage("UserAlreadyExists"));
                return View(vm);
            }

            // Only the coded password is stored. PasswordExpired starts false, LastPasswordChange
            // is set to the server's local time, and the role flags and Enabled come straight from
            // the posted model.
            User user = new User()
            {
                Username = vm.Username,
                Name = vm.Name,
                Description = vm.Description,
                Email = vm.Email,
                PhoneNumber1 = vm.PhoneNumber1,
                PhoneNumber2 = vm.PhoneNumber2,
                IsAdmin = vm.IsAdmin,
                IsTicketAdmin = vm.IsTicketAdmin,
                IsTicketWorker = vm.IsTicketWorker,
                Enabled = vm.Enabled,
                Password = MzAlmChecker.MzAlmChecker.GetCodedPassword(vm.Password),
                PasswordExpired = false,
                LastPasswordChange = DateTime.Now,             
                EnterpriseId = vm.EnterpriseId
            };

            // The username of the signed-in account, read from the session, is passed along with
            // the new record.
            userManager.Create(user, SessionControl.GetUsername());

            ApplicationLog.AuditLog("Usuário " + user.Username + " criado no sistema.");

            // Redirecting back to Index with the enterprise id brings the picker back to the same
            // enterprise.
            return RedirectToAction("Index", "AdminUsersUsers",
                         new { idSelectedEnterprise = vm.EnterpriseId});    
        }

        /// <summary>
        /// Fills the edit form the same way Details does, but without TrackingString.
        /// </summary>
        public ActionResult Edit(int id)
        {
            User user = userManager.GetById(id);      

            if(user == null)
            {
                return RedirectToAction("DeletedData","AppHome");
            }

            UserViewModel vm = new UserViewModel();
            vm.Id = user.Id;
            vm.Username = user.Username;
            vm.Name = user.Name;
            vm.Description = user.Description;
            vm.Email = user.Email;
            vm.PhoneNumber1 = user.PhoneNumber1;
            vm.PhoneNumber2 = user.PhoneNumber2;
            vm.IsAdmin = user.IsAdmin;
            vm.IsTicketAdmin = user.IsTicketAdmin;
            vm.IsTicketWorker = user.IsTicketWorker;
            vm.LastLogon = user.LastLogon;
            vm.LastPasswordChange = user.LastPasswordChange;
            vm.PasswordExpired = user.PasswordExpired;
            vm.Enabled = user.Enabled;
            vm.EnterpriseId = user.EnterpriseId;

            return View(vm);
        }

        /// <summary>
        /// The stored user is loaded before any validation, so a missing id redirects at once. Only
        /// Name, Description, Email, both phone numbers, the three role flags and Enabled are
        /// copied onto it. Username, EnterpriseId and the password keep their stored values
        /// whatever the form posts.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(UserViewModel vm)
        {
            User user = userManager.GetById(vm.Id);

            if (user == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }

            if (vm.Username == null)
            {
                vm.Username = string.Empty;
            }
            if (vm.Name == null)
            {
                vm.Name = string.Empty;
            }
            if (vm.Description == null)
            {
                vm.Description = string.Empty;
            }
            if (vm.Email == null)
            {
                vm.Email = string.Empty;
            }
            if (vm.PhoneNumber1 == null)
            {
                vm.PhoneNumber1 = string.Empty;
            }
            if (vm.PhoneNumber2 == null)
            {
                vm.PhoneNumber2 = string.Empty;
            }

            // The limits match Create: Description and Email up to 256 characters, phone numbers
            // up to 32. No Username checks run, because Username is not changed here.
            if (vm.Description.Length > 256)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Description") + ":" + MessageGetter.GetMessage("Object.MaxLenght256"));
                return View(vm);
            }
            if (vm.Email.Length > 256)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Email") + ":" + MessageGetter.GetMessage("Object.MaxLenght256"));
                return View(vm);
            }
            if (vm.PhoneNumber1.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.PhoneNumber1") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            if (vm.PhoneNumber2.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.PhoneNumber2") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }

            user.Name = vm.Name;
            user.Description = vm.Description;
            user.Email = vm.Email;
            user.PhoneNumber1 = vm.PhoneNumber1;
            user.PhoneNumber2 = vm.PhoneNumber2;
            user.IsAdmin = vm.IsAdmin;
            user.IsTicketAdmin = vm.IsTicketAdmin;
            user.IsTicketWorker = vm.IsTicketWorker;
            user.Enabled = vm.Enabled;

            // Writes the whole loaded object back under its own Id.
            userManager.Update(user.Id, user);

            ApplicationLog.AuditLog("Dados do usuário " + user.Username + " alterados.");

            // The redirect uses the posted EnterpriseId, not the stored one.
            return RedirectToAction("Index", "AdminUsersUsers",
                           new { idSelectedEnterprise = vm.EnterpriseId }); 
        }

        /// <summary>
        /// Fills the model like Edit; the password inputs start empty because Password is never
        /// copied from the User.
        /// </summary>
        public ActionResult ChangePassword(int id)
        {            
            User user = userManager.GetById(id);

            if (user == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }

            UserViewModel vm = new UserViewModel();
            vm.Id = user.Id;
            vm.Username = user.Username;
            vm.Name = user.Name;
            vm.Description = user.Description;
            vm.Email = user.Email;
            vm.PhoneNumber1 = user.PhoneNumber1;
            vm.PhoneNumber2 = user.PhoneNumber2;
            vm.IsAdmin = user.IsAdmin;
            vm.IsTicketAdmin = user.IsTicketAdmin;
            vm.IsTicketWorker = user.IsTicketWorker;
            vm.LastLogon = user.LastLogon;
            vm.LastPasswordChange = user.LastPasswordChange;
            vm.PasswordExpired = user.PasswordExpired;
            vm.Enabled = user.Enabled;
            vm.EnterpriseId = user.EnterpriseId;

            return View(vm);
        }

        /// <summary>
        /// Sets a new password for an existing user. The input is validated before the user is
        /// loaded; then the coded form is stored, LastPasswordChange is stamped with the current
        /// local time, and PasswordExpired is cleared.
        /// </summary>
        [HttpPost]
        public ActionResult ChangePassword(UserViewModel vm)
        {
            // Null handling works as in Create, so a missing field fails the 4-character minimum
            // instead of throwing.
            if (vm.Password == null)
            {
                vm.Password = string.Empty;
            }
            if (vm.PasswordConfirmation == null)
            {
                vm.PasswordConfirmation = string.Empty;
            }

            if (vm.Password.Length < 4)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Password") + ":" + MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }
            if (vm.Password != vm.PasswordConfirmation)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.User.Password") + ":" + MessageGetter.GetMessage("Object.Password.NotMatch"));
                return View(vm);
            }

            User user = userManager.GetById(vm.Id);

            if (user == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }
            user.Password = MzAlmChecker.MzAlmChecker.GetCodedPassword(vm.Password);
            user.LastPasswordChange = DateTime.Now;
            user.PasswordExpired = false;

            userManager.Update(user.Id, user);

            ApplicationLog.AuditLog("Senha alterada para usuário " + user.Username + ".");

            return RedirectToAction("Index", "AdminUsersUsers",
                          new { idSelectedEnterprise = vm.EnterpriseId }); 
        }

        /// <summary>
        /// Shows the record for confirmation; only the POST overload removes it.
        /// </summary>
        public ActionResult Delete(int id)
        {
            User user = userManager.GetById(id);

            if (user == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }

            UserViewModel vm = new UserViewModel();
            vm.Id = user.Id;
            vm.Username = user.Username;
            vm.Name = user.Name;
            vm.Description = user.Description;
            vm.Email = user.Email;
            vm.PhoneNumber1 = user.PhoneNumber1;
            vm.PhoneNumber2 = user.PhoneNumber2;
            vm.IsAdmin = user.IsAdmin;
            vm.IsTicketAdmin = user.IsTicketAdmin;
            vm.IsTicketWorker = user.IsTicketWorker;
            vm.LastLogon = user.LastLogon;
            vm.LastPasswordChange = user.LastPasswordChange;
            vm.PasswordExpired = user.PasswordExpired;
            vm.Enabled = user.Enabled;
            vm.EnterpriseId = user.EnterpriseId;

            return View(vm);
        }

        /// <summary>
        /// Only vm.Id is used to find and delete the user. The stored record is loaded first so its
        /// Username is still available for the audit line after deletion.
        /// </summary>
        [HttpPost]
        public ActionResult Delete(UserViewModel vm)
        {
            User user = userManager.GetById(vm.Id);

            if (user == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }

            userManager.DeleteById(vm.Id);

            ApplicationLog.AuditLog("Usuário " + user.Username + " removido do sistema.");

            // Like the other POST actions, it returns to the list for the posted enterprise.
            return RedirectToAction("Index", "AdminUsersUsers", new { idSelectedEnterprise = vm.EnterpriseId});             
        }


    }
}
