/*
 * Drives an admin screen for linking users to contracts. The screen first picks an enterprise and
 * then one of its users, and the list, create, edit and delete actions act on that user's links.
 * Each action loads whole lists through its manager objects and filters them in memory. The
 * enterprise and user ids travel with every form and redirect, so the page comes back to the same
 * selection. Create, edit and delete each write an audit log entry naming the contract code and
 * the username.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MzDataAccess;
using MzServiceTicker.DataViewModels;
using MzServiceTicker.Infrastructure.Session;
using MzCommon.MessageHandler;
using MzServiceTickerBusiness;
using MzServiceTickerModel;
using MzServiceTicker.Infrastructure;

namespace MzServiceTicker.Controllers
{
    public class AdminUserContractsUserContractsController : Controller
    {
        /// <summary>
        /// Each controller instance creates its own managers, and every action uses them for all
        /// data access.
        /// </summary>
        private ContractManager contractManager       = new ContractManager();
        private UserManager userManager               = new UserManager();
        private UserContractManager userContractManager = new UserContractManager();
        private EnterpriseManager enterpriseManager   = new EnterpriseManager();

        /// <summary>
        /// Builds the two drop-downs for the selector page. The first item of each list is a prompt
        /// whose Value is null, and the chosen ids are passed back so the view can mark them as
        /// selected.
        /// </summary>
        public ActionResult Index(int? idSelectedEnterprise, int? idSelectedUser)
        {
            // Sorting by name gives the enterprise drop-down alphabetical order, while users keep
            // the order the manager returns them in.
            List<Enterprise> enterprises = this.enterpriseManager.List().OrderBy(record => record.Name).ToList();
            var enterprisesList = new List<SelectListItem>();
            enterprisesList.Add(new SelectListItem
            {
                Text = MessageGetter.GetMessage("Object.Enterprises.Select"),
                Value = null
            });

            foreach (var enterprise in enterprises)
            {
                var selectedEnterprise = new SelectListItem();
                selectedEnterprise.Text = enterprise.Name;
                selectedEnterprise.Value = enterprise.Id.ToString();
                enterprisesList.Add(selectedEnterprise);
            }

            List<User> users = this.userManager.List();
            var usersList = new List<SelectListItem>();
            usersList.Add(new SelectListItem
            {
                Text = MessageGetter.GetMessage("Object.Users.Select"),
                Value = null
            });

            foreach (var user in users)
            {
                // Users are listed only after an enterprise is chosen. If idSelectedEnterprise is
                // null, the user drop-down holds only the prompt item.
                if (user.EnterpriseId == idSelectedEnterprise && idSelectedEnterprise != null)
                {
                    var selectedUser = new SelectListItem();
                    selectedUser.Text = user.Name;
                    selectedUser.Value = user.Id.ToString();
                    usersList.Add(selectedUser);
                }
            }
            var enterpriseUserSelectorViewModel = new EnterpriseUserSelectorViewModel();
            enterpriseUserSelectorViewModel.Enterprises = enterprisesList;
            enterpriseUserSelectorViewModel.idSelectedEnterprise = idSelectedEnterprise;
            enterpriseUserSelectorViewModel.idSelectedUser = idSelectedUser;
            enterpriseUserSelectorViewModel.Users = usersList;

            return View(enterpriseUserSelectorViewModel);
        }

        /// <summary>
        /// Returns the partial table of one user's contract links, meant to be loaded into the
        /// selector page.
        /// </summary>
        public ActionResult IndexList(int? idSelectedEnterprise, int? idSelectedUser)
        {
            // If either selection is missing, the action returns null, which MVC turns into an
            // empty response, so no table is drawn.
            if (idSelectedEnterprise == null || idSelectedUser == null)
            {
                return null;
            }

            List<UserContract> userContracts = this.userContractManager.List();
            List<UserContractViewModel> Results = new List<UserContractViewModel>();

            // Every link is loaded and then filtered by user id. Each match costs two more
            // lookups, one for the user and one for the contract.
            foreach (var userContract in userContracts)
            {
                if (userContract.UserId == idSelectedUser && idSelectedUser != null)
                {
                    var userContractViewModel = new UserContractViewModel();
                    userContractViewModel.Id = userContract.Id;

                    User user = this.userManager.GetById(userContract.UserId);
                    Contract contract = this.contractManager.GetById(userContract.ContractId);

                    // EnterpriseId is taken from the request parameter, not read from the user
                    // record, so the rows carry the enterprise picked on screen.
                    userContractViewModel.EnterpriseId = (int)idSelectedEnterprise;
                    userContractViewModel.ContractId = contract.Id;
                    userContractViewModel.UserId = user.Id;
                    userContractViewModel.UserUsername = user.Username;
                    userContractViewModel.ContractName = contract.Name;
                    userContractViewModel.ContractCode = contract.Code;
                    Results.Add(userContractViewModel);
                }
            }
            return PartialView("IndexList", Results);
        }

        /// <summary>
        /// Shows the form for a new link. The contract drop-down holds only the chosen enterprise's
        /// contracts, with the code as text and the id as value.
        /// </summary>
        public ActionResult Create(int idSelectedEnterprise, int idSelectedUser)
        {
            var userContractViewModel = new UserContractViewModel();
            userContractViewModel.EnterpriseId = idSelectedEnterprise;
            userContractViewModel.UserId = idSelectedUser;

            User user = this.userManager.GetById(idSelectedUser);
            userContractViewModel.UserUsername = user.Username;

            userContractViewModel.ContractCodes = new List<SelectListItem>();
            List<Contract> contracts = this.contractManager.List();
            foreach (var contract in contracts)
            {
                if (contract.EnterpriseId == idSelectedEnterprise)
                {
                    var selectedContract = new SelectListItem();
                    selectedContract.Text = contract.Code;
                    selectedContract.Value = contract.Id.ToString();
                    userContractViewModel.ContractCodes.Add(selectedContract);
                }
            }

            return View(userContractViewModel);
        }

        /// <summary>
        /// The same user and contract pair may not be linked twice. For example, if user 3 already
        /// has contract 7, posting user 3 with contract 7 shows the form again with an error and
        /// writes nothing.
        /// </summary>
        [HttpPost]
        public ActionResult Create(UserContractViewModel vm)
        {
            List<UserContract> userContracts = this.userContractManager.List();

            if (userContracts.Any(record => record.UserId == vm.UserId && record.ContractId == vm.ContractId))
            {
                // The option list is not part of the posted values, so it is rebuilt here for the
                // redisplayed view, again filtered by the posted EnterpriseId.
                vm.ContractCodes = new List<SelectListItem>();
                List<Contract> contracts = this.contractManager.List();
                foreach (var contract in contracts)
                {
                    if (contract.EnterpriseId == vm.EnterpriseId)
                    {
                        var selectedContract = new SelectListItem();
                        selectedContract.Text = contract.Code;
                        selectedContract.Value = contract.Id.ToString();
                        vm.ContractCodes.Add(selectedContract);
                    }
                }

                ModelState.AddModelError("", MessageGetter.GetErrorMessage("UserContractAlreadyExists"));
                return View(vm);
            }

            UserContract userContract = new UserContract();
            userContract.UserId = vm.UserId;
            userContract.ContractId = vm.ContractId;

            // The session username is passed along with the new record.
            this.userContractManager.Create(userContract, SessionControl.GetUsername());

            // The contract and user are loaded again only to put the contract code and username
            // into the audit message.
            Contract contractEdited = this.contractManager.GetById(vm.ContractId);
            User userEdited = this.userManager.GetById(vm.UserId);

            ApplicationLog.AuditLog("Nova associação de contrato " + contractEdited.Code + " com usuário " + userEdited.Username + " criada no sistema.", 0);

            // Goes back to the selector with both ids, so the same enterprise and user stay
            // selected.
            return RedirectToAction("Index", "AdminUserContractsUserContracts", new {idSelectedEnterprise = vm.EnterpriseId, idSelectedUser = vm.UserId});
        }

        /// <summary>
        /// Loads one link for editing. A missing id sends the user to the deleted-data page instead
        /// of failing.
        /// </summary>
        public ActionResult Edit(int id)
        {
            UserContract userContract = this.userContractManager.GetById(id);

            if (userContract == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }

            var userContractViewModel    = new UserContractViewModel();
            Contract contract            = this.contractManager.GetById(userContract.ContractId);
            User user = this.userManager.GetById(userContract.UserId);

            userContractViewModel.Id           = userContract.Id;
            userContractViewModel.UserId       = userContract.UserId;
            userContractViewModel.ContractId   = userContract.ContractId;
            userContractViewModel.ContractName = contract.Name;
            userContractViewModel.ContractCode = contract.Code;
            userContractViewModel.UserUsername = user.Username;
            // Here the enterprise comes from the user's own record, and it also limits the
            // contract drop-down below.
            userContractViewModel.EnterpriseId = user.EnterpriseId;

            userContractViewModel.ContractCodes = new List<SelectListItem>();
            List<Contract> contracts = this.contractManager.List();
            foreach (var contractSingle in contracts)
            {
                if (contractSingle.EnterpriseId == user.EnterpriseId)
                {
                    var selectedContract = new SelectListItem();
                    selectedContract.Text = contractSingle.Code;
                    selectedContract.Value = contractSingle.Id.ToString();
                    userContractViewModel.ContractCodes.Add(selectedContract);
                }
            }
            return View(userContractViewModel);
        }

        /// <summary>
        /// Saves a changed link if the record still exists and the new pair is not taken by another
        /// record.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(UserContractViewModel vm)
        {
            var userContract = this.userContractManager.GetById(vm.Id);

            if (userContract == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }

            List<UserContract> userContracts = this.userContractManager.List();

            // The record being edited is left out of the check, so saving it unchanged succeeds.
            // For example, if record 5 links user 3 to contract 7 and is resaved with contract 7,
            // only record 5 matches, and it is excluded.
            if (userContracts.Any(record => record.UserId == vm.UserId && record.ContractId == vm.ContractId && record.Id != vm.Id))
            {
                vm.ContractCodes = new List<SelectListItem>();
                List<Contract> contracts = this.contractManager.List();
                foreach (var contract in contracts)
                {
                    if (contract.EnterpriseId == vm.EnterpriseId)
                    {
                        var selectedContract = new SelectListItem();
                        selectedContract.Text = contract.Code;
                        selectedContract.Value = contract.Id.ToString();
                        vm.ContractCodes.Add(selectedContract);
                    }
                }

                // This message key differs from the one Create uses for the same duplicate
                // condition.
                ModelState.AddModelError("", MessageGetter.GetErrorMessage("UserContractCodeInUse"));
                return View(vm);
            }

            // Only the user and contract ids are copied onto the stored entity. Its other fields
            // stay as they were loaded.
            userContract.UserId     = vm.UserId;
            userContract.ContractId = vm.ContractId;

            // Update takes the id, the changed entity and a boolean flag.
            this.userContractManager.Update(userContract.Id, userContract, false);

            Contract contractEdited = this.contractManager.GetById(userContract.ContractId);
            User userEdited = this.userManager.GetById(userContract.UserId);

            ApplicationLog.AuditLog("Associação de contrato " + contractEdited.Code + " com usuário " + userEdited.Username + " alterada no sistema.", 0);

            return RedirectToAction("Index", "AdminUserContractsUserContracts", new { idSelectedEnterprise = vm.EnterpriseId, idSelectedUser = vm.UserId });
        }

        /// <summary>
        /// Shows the delete confirmation with the same fields as Edit but without the contract
        /// drop-down. A missing record redirects the same way.
        /// </summary>
        public ActionResult Delete(int id)
        {
            UserContract userContract = this.userContractManager.GetById(id);

            if (userContract == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }

            var userContractViewModel = new UserContractViewModel();
            Contract contract = this.contractManager.GetById(userContract.ContractId);
            User user = this.userManager.GetById(userContract.UserId);

            userContractViewModel.Id           = userContract.Id;
            userContractViewModel.UserId       = userContract.UserId;
            userContractViewModel.ContractId   = userContract.ContractId;
            userContractViewModel.ContractName = contract.Name;
            userContractViewModel.ContractCode = contract.Code;
            userContractViewModel.UserUsername = user.Username;
            userContractViewModel.EnterpriseId = user.EnterpriseId;

            return View(userContractViewModel);
        }

        /// <summary>
        /// Deletes the link whose id was posted, using the ids carried by the confirmation form.
        /// </summary>
        [HttpPost]
        public ActionResult Delete(UserContractViewModel vm)
        {
            // The contract and user are read before the delete so the audit message can still name
            // the contract code and username.
            Contract contractEdited = this.contractManager.GetById(vm.ContractId);
            User userEdited = this.userManager.GetById(vm.UserId);
            this.userContractManager.DeleteById(vm.Id);
            ApplicationLog.AuditLog("Associação de contrato " + contractEdited.Code + " com usuário " + userEdited.Username + " excluída no sistema.", 0);
            // Goes back to the selector with the posted enterprise and user, so the refreshed list
            // shows the remaining links of that user.
            return RedirectToAction("Index", "AdminUserContractsUserContracts", new { idSelectedEnterprise = vm.EnterpriseId, idSelectedUser = vm.UserId });
        }
    }
}
