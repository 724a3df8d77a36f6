/*
 * Serves the ticket screens of the application, plus session actions, error pages and the caller's
 * own password change. Index renders the filter form and IndexList returns the matching tickets as
 * a partial view. The create and edit actions build the same two dropdowns on GET and again on
 * POST: contracts and users of the session's enterprise, narrowed for non-ticket-admins to the
 * caller's own contracts and to the caller alone. Those lists are the allowed choices when the
 * posted form is validated. Details, Edit and Delete first pass the loaded ticket through
 * IsTicketAllowed. When the ticket is missing or not allowed, they redirect to DeletedData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MzCommon;
using MzCommon.MessageHandler;
using MzDataAccess;
using MzServiceTicker.DataViewModels;
using MzServiceTicker.ViewModels;
using MzServiceTicker.Infrastructure;
using MzServiceTicker.Infrastructure.Session;
using MzServiceTicker.Infrastructure.BusinessObject;
using MzServiceTickerBusiness;
using MzServiceTickerModel;


namespace MzServiceTicker.Controllers
{
    /// <summary>
    /// Classe que controla as ações relativas a Administração e outras funções do sistema.
    /// </summary>
    public class AppHomeController : BaseController
    {
        /// <summary>
        /// These managers are created with each controller instance and shared by the actions and
        /// IsTicketAllowed. IndexList and the password actions also create local managers of their
        /// own.
        /// </summary>
        private TicketManager ticketManager = new TicketManager();
        private UserManager userManager = new UserManager();
        private UserContractManager userContractManager = new UserContractManager();
        private ContractManager contractManager = new ContractManager();

        /// <summary>
        /// Builds the filter selector page and echoes the incoming filter values back into the view
        /// model so the form shows them again. It does not query tickets; IndexList does that.
        /// </summary>
        public ActionResult Index(
            string screenKey,
            int? filterContractId,
            int? filterUserId,
            int? filterStatusId,
            string filterCode,
            DateTime? filterStartDate,
            DateTime? filterEndDate,
            string filterPriority,
            string filterCustomerBranch)
        {
            // The session supplies the caller's id, enterprise and admin flag, and every list
            // below depends on them.
            int callerUserId = SessionControl.GetUserId();

            DataWhereFilter dwf = new DataWhereFilter();
            dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "EnterpriseId", DataWhereFilter.DataWhereFilterOperator.Equals, SessionControl.GetEnterpriseId());

            // User-contract links are loaded for all users with no filter, and the contract loop
            // below narrows them to the caller. Users and contracts are restricted by the
            // EnterpriseId clause in dwf.
            List<UserContract> userContractList = userContractManager.List(null, null, null, -1, -1);
            List<User> users = userManager.List(dwf, null, null, -1, -1);
            List<Contract> contracts = contractManager.List(dwf, null, null, -1, -1);

            TicketFilterSelectorViewModel vm = new TicketFilterSelectorViewModel();

            # region Fill SelectListItem : Contracts
            List<SelectListItem> list = new List<SelectListItem>();
            // The first entry is a prompt with a null Value, so an unselected dropdown posts no
            // contract id.
            list.Add(new SelectListItem { Text = MessageGetter.GetMessage("Object.Contracts.Select"), Value = null });

            foreach (Contract item in contracts)
            {
                // A ticket admin sees every contract of the enterprise. Anyone else sees only
                // contracts that have a UserContract row pairing them with the caller.
                if (!SessionControl.IsTicketAdminSession())
                {
                    if (!(from record
                          in userContractList
                          where record.UserId == callerUserId && record.ContractId == item.Id
                          select record).Any())
                        continue;
                }

                list.Add(new SelectListItem { Text = item.Code, Value = item.Id.ToString() });
            }
            vm.Contracts = list;

            # endregion
            # region Fill SelectListItem : Users

            List<SelectListItem> usrList = new List<SelectListItem>();
            usrList.Add(new SelectListItem { Text = MessageGetter.GetMessage("Object.Users.Select"), Value = null });

            // Ticket admins get every user of the enterprise. Others get only their own entry, so
            // the list is the prompt plus at most one user.
            foreach (User item in users)
                if (SessionControl.IsTicketAdminSession() || item.Id == callerUserId)
                    usrList.Add(new SelectListItem { Text = item.Username, Value = item.Id.ToString() });

            vm.Users = usrList;
            # endregion
            # region Fill SelectListItem : Statuses

            List<SelectListItem> statusesList = new List<SelectListItem>();
            statusesList.Add(new SelectListItem { Text = "Todos", Value = null });
            // Each option's Value is its zero-based position in the array from Enum.GetValues. For
            // example, the third member listed gets Value "2".
            int ind = 0;
            foreach (var item in Enum.GetValues(typeof(Ticket.StatusType)))
            {
                statusesList.Add(new SelectListItem { Text = item.ToString(), Value = ind.ToString() });
                ind++;
            }

            vm.Statuses = statusesList;
            # endregion

            vm.filterContractId = filterContractId;
            vm.filterUserId = filterUserId;
            vm.filterStatusId = filterStatusId;

            // Null strings from the query become empty strings, so the view always receives a
            // value for these text filters.
            if (filterCode != null)
                vm.filterCode = filterCode;
            else
                vm.filterCode = string.Empty;

            // With no dates supplied, the form defaults to the last seven days: start is now minus
            // seven days and end is now.
            if (filterStartDate.HasValue)
                vm.filterStartDate = filterStartDate.Value;
            else
                vm.filterStartDate = DateTime.Now.AddDays(-7);

            if (filterEndDate.HasValue)
                vm.filterEndDate = filterEndDate.Value;
            else
                vm.filterEndDate = DateTime.Now;

            if (filterPriority != null)
                vm.filterPriority = filterPriority;
            else
                vm.filterPriority = string.Empty;

            if (filterCustomerBranch != null)
                vm.filterCustomerBranch = filterCustomerBranch;
            else
                vm.filterCustomerBranch = string.Empty;

            return View(vm);
        }

        /// <summary>
        /// Returns the ticket list for the chosen filters. A where clause is built only from values
        /// actually supplied, ordered by open date newest first. The results are then filtered in
        /// memory by enterprise and, for non-admins, by the caller's contracts.
        /// </summary>
        public ActionResult IndexList(
            int? filterContractId,
            int? filterUserId,
            Ticket.StatusType? filterStatusId,
            string filterCode,
            DateTime? filterStartDate,
            DateTime? filterEndDate,
            string filterPriority,
            string filterCustomerBranch)
        {
            int callerUserId = SessionControl.GetUserId();

            #region Obtém a rl de contratos do usuário

            // Only the caller's own UserContract rows are loaded here, so the contract check in
            // the loop needs no user comparison.
            UserContractManager ucManager = new UserContractManager();
            DataWhereFilter ucDwf = new DataWhereFilter();
            ucDwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "UserId", DataWhereFilter.DataWhereFilterOperator.Equals, callerUserId);

            List<MzServiceTickerModel.UserContract> currentUserContractList = ucManager.List(ucDwf, null, null, -1, -1);

            #endregion

            TicketManager manager = new TicketManager();
            List<TicketViewModel> listView = new List<TicketViewModel>();

            DataOrderByFilter dobf = new DataOrderByFilter();
            // Descending order on TicketOpenDateTime puts the most recently opened tickets first
            // in the partial view.
            dobf.AddFilterItem("TicketOpenDateTime", DataOrderByFilter.DataOrderByFilterDirection.Descending);

            DataWhereFilter dwf = new DataWhereFilter();
            // Each supplied filter adds one AND clause. Null ids and null or empty strings add
            // nothing, so they impose no restriction.
            if (filterContractId.HasValue)
                dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "ContractId", DataWhereFilter.DataWhereFilterOperator.Equals, filterContractId);
            if (filterUserId.HasValue)
                dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "UserId", DataWhereFilter.DataWhereFilterOperator.Equals, filterUserId);
            if (filterStatusId.HasValue)
                dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "Status", DataWhereFilter.DataWhereFilterOperator.Equals, filterStatusId);
            if (!string.IsNullOrEmpty(filterCode))
                dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "Code", DataWhereFilter.DataWhereFilterOperator.Equals, filterCode);
            if (filterStartDate.HasValue)
                dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "TicketOpenDateTime", DataWhereFilter.DataWhereFilterOperator.GreaterEqualThan, filterStartDate);
            // One day is added to the end value before the less-or-equal comparison. If the end is
            // midnight of day D, the bound becomes midnight of D+1, so tickets opened at any time
            // on D pass.
            if (filterEndDate.HasValue)
            {
                DateTime filterEndDateValue = filterEndDate.Value;
                filterEndDateValue = filterEndDateValue.AddDays(1);
                dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "TicketOpenDateTime", DataWhereFilter.DataWhereFilterOperator.LessEqualThan, filterEndDateValue);
            }
            int filterPriorityValue;
            // Priority arrives as a string, and only a value that parses as an integer adds a
            // clause. Empty or non-numeric text, such as "high", applies no priority filter.
            if (int.TryParse(filterPriority, out filterPriorityValue))
                dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "Priority", DataWhereFilter.DataWhereFilterOperator.Equals, filterPriorityValue);
            if (!string.IsNullOrEmpty(filterCustomerBranch))
                dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "CustomerBranch", DataWhereFilter.DataWhereFilterOperator.Equals, filterCustomerBranch);

            List<Ticket> list;
            // When no clause was added, null is passed instead of an empty filter object.
            if (dwf.FilterItens.Count() > 0)
                list = manager.List(dwf, null, dobf, -1, -1);
            else
                list = manager.List(null, null, dobf, -1, -1);


            foreach (var item in list)
            {
                // Enterprise scoping happens here, not in the query. Each ticket's contract is
                // fetched by id, and tickets whose contract belongs to another enterprise are
                // skipped. That is one GetById per returned ticket.
                Contract c = contractManager.GetById(item.ContractId);
                if (c.EnterpriseId == SessionControl.GetEnterpriseId())
                {

                    // Non-ticket-admins keep only tickets whose contract appears among their own
                    // UserContract rows. Ticket admins see every ticket of the enterprise that
                    // passed the filters.
                    if (!SessionControl.IsTicketAdminSession())
                        if (!(from record
                              in currentUserContractList
                              where record.ContractId == item.ContractId
                              select record).Any())
                            continue;

                    // Only the ticket's own fields and ids are copied. ContractCode, Username and
                    // TrackingString stay unset in the list, unlike Details.
                    TicketViewModel view = new TicketViewModel();

                    view.Id = item.Id;
                    view.Code = item.Code;
                    view.Priority = item.Priority;
                    view.Status = item.Status;
                    view.CustomerBranch = item.CustomerBranch;
                    view.CustomerBranchName = item.CustomerBranchName;
                    view.TicketDescription = item.TicketDescription;
                    view.TicketOpenDateTime = item.TicketOpenDateTime;
                    view.TicketDueDateTime = item.TicketDueDateTime;
                    view.ServiceStartDateTime = item.ServiceStartDateTime;
                    view.ServiceEndDateTime = item.ServiceEndDateTime;
                    view.TicketComments = item.TicketComments;
                    view.ServiceComments = item.ServiceComments;

                    view.UserId = item.UserId;
                    view.ContractId = item.ContractId;

                    listView.Add(view);
                }
            }

            return PartialView("IndexList", listView);
        }

        /// <summary>
        /// Renderiza uma nova página são os parametros de entrada.
        /// </summary>
        public ActionResult Create()
        {
            // Prepares an empty ticket form. The contract and user dropdowns follow the same rules
            // as Index, with users sorted by Username and contracts by Code.
            int callerUserId = SessionControl.GetUserId();

            DataWhereFilter dwf = new DataWhereFilter();
            dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "EnterpriseId", DataWhereFilter.DataWhereFilterOperator.Equals, SessionControl.GetEnterpriseId());

            List<UserContract> userContractList = userContractManager.List(null, null, null, -1, -1);
            List<User> users = userManager.List(dwf, null, null, -1, -1).OrderBy(record=>record.Username).ToList();
            List<Contract> contracts = contractManager.List(dwf, null, null, -1, -1).OrderBy(record => record.Code).ToList();

            TicketViewModel vm = new TicketViewModel();
            # region Fill SelectListItem : Contracts

            List<SelectListItem> list = new List<SelectListItem>();
            list.Add(new SelectListItem { Text = MessageGetter.GetMessage("Object.Contracts.Select"), Value = null });

            foreach (Contract item in contracts)
            {
                if (!SessionControl.IsTicketAdminSession())
                {
                    if (!(from record
                          in userContractList
                          where record.UserId == callerUserId && record.ContractId == item.Id
                          select record).Any())
                        continue;
                }

                list.Add(new SelectListItem { Text = item.Code, Value = item.Id.ToString() });
            }

            vm.Contracts = list;


            # endregion

            # region Fill SelectListItem : Users

            List<SelectListItem> usrList = new List<SelectListItem>();
            usrList.Add(new SelectListItem { Text = MessageGetter.GetMessage("Object.Users.Select"), Value = null });

            foreach (User item in users)
                if (SessionControl.IsTicketAdminSession() || item.Id == callerUserId)
                    usrList.Add(new SelectListItem { Text = item.Username, Value = item.Id.ToString() });

            vm.Users = usrList;
            # endregion

            // Default times: open and service start are now, while due and service end are three
            // days later.
            vm.TicketOpenDateTime = DateTime.Now;
            vm.TicketDueDateTime = DateTime.Now.AddDays(3);
            vm.ServiceStartDateTime = DateTime.Now;
            vm.ServiceEndDateTime = DateTime.Now.AddDays(3);

            return View(vm);
        }


        /// <summary>
        /// Efetua a criação/inclusão do registro no banco de dados.
        /// </summary>
        [HttpPost]
        public ActionResult Create(TicketViewModel vm)
        {
            // The dropdowns are rebuilt before validation for two reasons. Every failed check
            // returns View(vm), which needs them. The lists also define which user and contract
            // ids this caller may choose.
            int callerUserId = SessionControl.GetUserId();

            DataWhereFilter dwf = new DataWhereFilter();
            dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "EnterpriseId", DataWhereFilter.DataWhereFilterOperator.Equals, SessionControl.GetEnterpriseId());

            List<UserContract> userContractList = userContractManager.List(null, null, null, -1, -1);
            List<User> users = userManager.List(dwf, null, null, -1, -1).OrderBy(record => record.Username).ToList();
            List<Contract> contracts = contractManager.List(dwf, null, null, -1, -1).OrderBy(record => record.Code).ToList();

            # region Fill SelectListItem : Contracts

            List<SelectListItem> list = new List<SelectListItem>();
            list.Add(new SelectListItem { Text = MessageGetter.GetMessage("Object.Contracts.Select"), Value = null });

            foreach (Contract item in contracts)
            {
                if (!SessionControl.IsTicketAdminSession())
                {
                    if (!(from record
                          in userContractList
                          where record.UserId == callerUserId && record.ContractId == item.Id
                          select record).Any())
                        continue;
                }

                list.Add(new SelectListItem { Text = item.Code, Value = item.Id.ToString() });
            }

            vm.Contracts = list;


            # endregion
            # region Fill SelectListItem : Users

            List<SelectListItem> usrList = new List<SelectListItem>();
            usrList.Add(new SelectListItem { Text = MessageGetter.GetMessage("Object.Users.Select"), Value = null });

            foreach (User item in users)
                if (SessionControl.IsTicketAdminSession() || item.Id == callerUserId)
                    usrList.Add(new SelectListItem { Text = item.Username, Value = item.Id.ToString() });

            vm.Users = usrList;

            # endregion
            # region Validar regras de negócio e criar o objeto de inserção

            // Null text fields become empty strings so the Length and Contains checks below can
            // run on fields the form left blank.
            if(vm.Code == null) vm.Code = string.Empty;
            if(vm.CustomerBranch == null) vm.CustomerBranch = string.Empty;
            if(vm.CustomerBranchName == null) vm.CustomerBranchName = string.Empty;
            if(vm.TicketDescription == null) vm.TicketDescription = string.Empty;
            if(vm.TicketComments == null) vm.TicketComments = string.Empty;
            if (vm.ServiceComments == null) vm.ServiceComments = string.Empty;


            # region ValidarChaveUnica
            // The code must be unique among all tickets. The list is loaded with no filter, so
            // codes from every enterprise count, and the match is an exact, case-sensitive string
            // comparison done in memory.
            List<Ticket> ticketList = ticketManager.List(null, null, null, -1, -1);
            if ((from record
            in ticketList
                 where record.Code == vm.Code
                 select record).Any())
            {
                // Checks return on the first failure, so the form shows at most one error and
                // later rules are not evaluated.
                ModelState.AddModelError("", MessageGetter.GetErrorMessage("TicketAlreadyExists"));
                return View(vm);
            }
            # endregion
            # region ValidarCampos

            // The chosen user must match a Value in usrList. For a non-admin, that means only the
            // caller's own id is accepted. The prompt's null Value never matches a posted id.
            if (vm.UserId == null || !usrList.Any(record => record.Value == vm.UserId.ToString()))
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.UserId") + ":" + MessageGetter.GetMessage("Object.NeedChoice"));
                return View(vm);
            }

            // The same rule applies to contracts. A non-admin can only attach a ticket to a
            // contract linked to them, and ids from other enterprises are never in the list.
            if (vm.ContractId == null || !list.Any(record => record.Value == vm.ContractId.ToString()))
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.ContractId") + ":" + MessageGetter.GetMessage("Object.NeedChoice"));
                return View(vm);
            }

            // Code rules are no spaces and a length of 4 to 32 characters. For example, "AB1"
            // fails the minimum and "AB 12" fails the space check first.
            if (vm.Code.Contains(" "))
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.Code") + ":" + MessageGetter.GetMessage("Object.ContainSpaces"));
                return View(vm);
            }

            if (vm.Code.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.Code") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }

            if (vm.Code.Length < 4)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.Code") + ":" + MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }

            // The text limits are 32 characters for the branch fields, 256 for the description and
            // 4096 for each comment field.
            if (vm.CustomerBranch.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.CustomerBranch") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            if (vm.CustomerBranchName.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.CustomerBranchName") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }

            if (vm.TicketDescription.Length > 256)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.CustomerBranchName") + ":" + MessageGetter.GetMessage("Object.MaxLenght256"));
                return View(vm);
            }

            if (vm.TicketComments.Length > 4096)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.TicketComments") + ":" + MessageGetter.GetMessage("Object.MaxLenght4096"));
                return View(vm);
            }

            if (vm.ServiceComments.Length > 4096)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.SserviceComments") + ":" + MessageGetter.GetMessage("Object.MaxLenght4096"));
                return View(vm);
            }

            // Only priorities 0, 1 and 2 are accepted.
            if (vm.Priority < 0 || vm.Priority > 2)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.Priority") + ":" + MessageGetter.GetMessage("Object.Between1And3"));
                return View(vm);
            }

            # endregion


            # region ObterCampos
            // Builds the new entity from the validated form. UserId.Value and ContractId.Value
            // cannot be null here because the checks above return when they are.
            Ticket object2Create = new Ticket();
            object2Create.Code = vm.Code;
            object2Create.Priority = vm.Priority;
            object2Create.Status = vm.Status;
            object2Create.CustomerBranch = vm.CustomerBranch;
            object2Create.CustomerBranchName = vm.CustomerBranchName;
            object2Create.TicketDescription = vm.TicketDescription;
            object2Create.TicketOpenDateTime = vm.TicketOpenDateTime;
            object2Create.TicketDueDateTime = vm.TicketDueDateTime;
            object2Create.ServiceStartDateTime = vm.ServiceStartDateTime;
            object2Create.ServiceEndDateTime = vm.ServiceEndDateTime;
            object2Create.TicketComments = vm.TicketComments;
            object2Create.ServiceComments = vm.ServiceComments;
            object2Create.UserId = vm.UserId.Value;
            object2Create.ContractId = vm.ContractId.Value;
            # endregion
            # endregion

            
            // The session username is passed along with the new ticket to the manager's Create.
            ticketManager.Create(object2Create, SessionControl.GetUsername());

            // The audit entry is written only after Create returns, so failed validations leave no
            // log entry.
            ApplicationLog.AuditLog("Ticket " + object2Create.Code + " criado no sistema.", 0);

            return RedirectToAction("Index", "AppHome");
        }

        /// <summary>
        /// Indica se o ticket é da empresa da sessão e, para quem não é administrador de tickets, de um contrato do usuário.
        /// </summary>
        private bool IsTicketAllowed(Ticket ticket)
        {
            // The enterprise is checked first, through the ticket's contract. A ticket from
            // another enterprise is refused even for ticket admins.
            Contract c = contractManager.GetById(ticket.ContractId);
            if (c.EnterpriseId != SessionControl.GetEnterpriseId())
                return false;

            // Ticket admins pass without the contract lookup because of short-circuit evaluation.
            // Others need a UserContract row pairing their session user id with the ticket's
            // contract. All link rows are loaded and searched in memory.
            return SessionControl.IsTicketAdminSession()
                || userContractManager.List(null, null, null, -1, -1).Any(record => record.UserId == SessionControl.GetUserId() && record.ContractId == ticket.ContractId);
        }

        /// <summary>
        /// Renderiza uma página com os detalhes da entidade em questão.
        /// </summary>
        /// <param name="id">ID do registro.</param>
        public ActionResult Details(int id)
        {
            // A missing ticket and a ticket the caller may not see both redirect to DeletedData,
            // so the two cases look the same to the user.
            Ticket ticket = ticketManager.GetById(id);

            if (ticket == null || !IsTicketAllowed(ticket))
                return RedirectToAction("DeletedData", "AppHome");

            TicketViewModel view = new TicketViewModel();

            view.Id = ticket.Id;
            view.Code = ticket.Code;
            view.Priority = ticket.Priority;
            view.Status = ticket.Status;
            view.CustomerBranch = ticket.CustomerBranch;
            view.CustomerBranchName = ticket.CustomerBranchName;
            view.TicketDescription = ticket.TicketDescription;
            view.TicketOpenDateTime = ticket.TicketOpenDateTime;
            view.TicketDueDateTime = ticket.TicketDueDateTime;
            view.ServiceStartDateTime = ticket.ServiceStartDateTime;
            view.ServiceEndDateTime = ticket.ServiceEndDateTime;
            view.TicketComments = ticket.TicketComments;
            view.ServiceComments = ticket.ServiceComments;

            view.UserId = ticket.UserId;
            view.ContractId = ticket.ContractId;

            // The contract and user are loaded only to show their code and username.
            // TrackingString is built from the ticket itself.
            Contract cont = contractManager.GetById(ticket.ContractId);
            User user = userManager.GetById(ticket.UserId);

            view.ContractCode = cont.Code;
            view.Username = user.Username;

            view.TrackingString = TrackingString.GetObjectTrackingString(ticket);

            return View(view);
        }

        /// <summary>
        /// Renderiza uma página de edição de conteúdo.
        /// </summary>
        /// <param name="id">ID do registro a ser editado.</param>
        public ActionResult Edit(int id)
        {
            #region Verifica parâmetros de entrada e de segurança.
            // The edit form applies the same existence and access gate as Details before anything
            // is built.
            Ticket ticket = ticketManager.GetById(id);

            if (ticket == null || !IsTicketAllowed(ticket))
                return RedirectToAction("DeletedData", "AppHome");
            #endregion

            // The dropdowns are built exactly as in Create, so the form offers the same choices
            // the POST will later accept.
            int callerUserId = SessionControl.GetUserId();

            DataWhereFilter dwf = new DataWhereFilter();
            dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "EnterpriseId", DataWhereFilter.DataWhereFilterOperator.Equals, SessionControl.GetEnterpriseId());

            List<UserContract> userContractList = userContractManager.List(null, null, null, -1, -1);
            List<User> users = userManager.List(dwf, null, null, -1, -1).OrderBy(record => record.Username).ToList();
            List<Contract> contracts = contractManager.List(dwf, null, null, -1, -1).OrderBy(record => record.Code).ToList();

            TicketViewModel vm = new TicketViewModel();
            
            #region Fill SelectListItem : Contracts

            List<SelectListItem> list = new List<SelectListItem>();
            list.Add(new SelectListItem { Text = MessageGetter.GetMessage("Object.Contracts.Select"), Value = null });

            foreach (Contract item in contracts)
            {
                if (!SessionControl.IsTicketAdminSession())
                {
                    if (!(from record
                          in userContractList
                          where record.UserId == callerUserId && record.ContractId == item.Id
                          select record).Any())
                        continue;
                }

                list.Add(new SelectListItem { Text = item.Code, Value = item.Id.ToString() });
            }

            vm.Contracts = list;


            # endregion

            # region Fill SelectListItem : Users

            List<SelectListItem> usrList = new List<SelectListItem>();
            usrList.Add(new SelectListItem { Text = MessageGetter.GetMessage("Object.Users.Select"), Value = null });

            foreach (User item in users)
                if (SessionControl.IsTicketAdminSession() || item.Id == callerUserId)
                    usrList.Add(new SelectListItem { Text = item.Username, Value = item.Id.ToString() });

            vm.Users = usrList;

            # endregion

            #region Estabelecendo valores para os elementos da interface            

            // The form is filled with the stored values, including the current UserId and
            // ContractId, so the dropdowns preselect them when they are in the lists.
            vm.Id = ticket.Id;
            vm.Code = ticket.Code;
            vm.Priority = ticket.Priority;
            vm.Status = ticket.Status;
            vm.CustomerBranch = ticket.CustomerBranch;
            vm.CustomerBranchName = ticket.CustomerBranchName;
            vm.TicketDescription = ticket.TicketDescription;
            vm.TicketOpenDateTime = ticket.TicketOpenDateTime;
            vm.TicketDueDateTime = ticket.TicketDueDateTime;
            vm.ServiceStartDateTime = ticket.ServiceStartDateTime;
            vm.ServiceEndDateTime = ticket.ServiceEndDateTime;
            vm.TicketComments = ticket.TicketComments;
            vm.ServiceComments = ticket.ServiceComments;

            vm.UserId = ticket.UserId;
            vm.ContractId = ticket.ContractId;

            Contract cont = contractManager.GetById(ticket.ContractId);
            User user = userManager.GetById(ticket.UserId);

            vm.ContractCode = cont.Code;
            vm.Username = user.Username;

            vm.TrackingString = TrackingString.GetObjectTrackingString(ticket);

            return View(vm);
            #endregion
        }


        /// <summary>
        /// Efetua a edição do registro selecionado.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(TicketViewModel vm)
        {
            #region Verifica parâmetros de entrada e de segurança.
            // The ticket is reloaded by the posted Id and passes the access gate again. An Id
            // changed in the form is held to the same rule as the GET.
            Ticket ticket = ticketManager.GetById(vm.Id);

            if (ticket == null || !IsTicketAllowed(ticket))
                return RedirectToAction("DeletedData", "AppHome");
            #endregion

            // The dropdowns are rebuilt for the same reasons as in the Create POST: they are
            // needed to redisplay the form and they bound the accepted ids.
            int callerUserId = SessionControl.GetUserId();

            DataWhereFilter dwf = new DataWhereFilter();
            dwf.AddFilterItem(DataWhereFilter.DataWhereFilterItemType.And, "EnterpriseId", DataWhereFilter.DataWhereFilterOperator.Equals, SessionControl.GetEnterpriseId());

            List<UserContract> userContractList = userContractManager.List(null, null, null, -1, -1);
            List<User> users = userManager.List(dwf, null, null, -1, -1).OrderBy(record => record.Username).ToList();
            List<Contract> contracts = contractManager.List(dwf, null, null, -1, -1).OrderBy(record => record.Code).ToList();

            #region Fill SelectListItem : Contracts

            List<SelectListItem> list = new List<SelectListItem>();
            list.Add(new SelectListItem { Text = MessageGetter.GetMessage("Object.Contracts.Select"), Value = null });

            foreach (Contract item in contracts)
            {
                if (!SessionControl.IsTicketAdminSession())
                {
                    if (!(from record
                          in userContractList
                          where record.UserId == callerUserId && record.ContractId == item.Id
                          select record).Any())
                        continue;
                }

                list.Add(new SelectListItem { Text = item.Code, Value = item.Id.ToString() });
            }
            vm.Contracts = list;


            # endregion

            # region Fill SelectListItem : Users

            List<SelectListItem> usrList = new List<SelectListItem>();
            usrList.Add(new SelectListItem { Text = MessageGetter.GetMessage("Object.Users.Select"), Value = null });

            foreach (User item in users)
                if (SessionControl.IsTicketAdminSession() || item.Id == callerUserId)
                    usrList.Add(new SelectListItem { Text = item.Username, Value = item.Id.ToString() });

            vm.Users = usrList;

            # endregion

            # region Validar regras de negócio e criar o objeto de alteração
            // Null text fields become empty strings before the length checks.
            if(vm.Code == null) vm.Code = string.Empty;
            if(vm.CustomerBranch == null) vm.CustomerBranch = string.Empty;
            if(vm.CustomerBranchName == null) vm.CustomerBranchName = string.Empty;
            if(vm.TicketDescription == null) vm.TicketDescription = string.Empty;
            if(vm.TicketComments == null) vm.TicketComments = string.Empty;
            if (vm.ServiceComments == null) vm.ServiceComments = string.Empty;
            
            # region ValidarCampos

            // The user and contract checks match Create. Code is neither validated nor checked for
            // uniqueness here.
            if (vm.UserId == null || !usrList.Any(record => record.Value == vm.UserId.ToString()))
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.UserId") + ":" + MessageGetter.GetMessage("Object.NeedChoice"));
                return View(vm);
            }

            if (vm.ContractId == null || !list.Any(record => record.Value == vm.ContractId.ToString()))
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.ContractId") + ":" + MessageGetter.GetMessage("Object.NeedChoice"));
                return View(vm);
            }

            if (vm.CustomerBranch.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.CustomerBranch") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            if (vm.CustomerBranchName.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.CustomerBranchName") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }

            if (vm.TicketDescription.Length > 256)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.CustomerBranchName") + ":" + MessageGetter.GetMessage("Object.MaxLenght256"));
                return View(vm);
            }

            if (vm.TicketComments.Length > 4096)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.TicketComments") + ":" + MessageGetter.GetMessage("Object.MaxLenght4096"));
                return View(vm);
            }

            if (vm.ServiceComments.Length > 4096)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.SserviceComments") + ":" + MessageGetter.GetMessage("Object.MaxLenght4096"));
                return View(vm);
            }

            if (vm.Priority < 0 || vm.Priority > 2)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Ticket.Priority") + ":" + MessageGetter.GetMessage("Object.Between1And3"));
                return View(vm);
            }

            # endregion

            // The changes are copied onto the ticket loaded above, not onto a new object. Code and
            // Id are not copied from the form, so the stored code stays as it was.
            ticket.Priority = vm.Priority;
            ticket.Status = vm.Status;
            ticket.CustomerBranch = vm.CustomerBranch;
            ticket.CustomerBranchName = vm.CustomerBranchName;
            ticket.TicketDescription = vm.TicketDescription;
            ticket.TicketOpenDateTime = vm.TicketOpenDateTime;
            ticket.TicketDueDateTime = vm.TicketDueDateTime;
            ticket.ServiceStartDateTime = vm.ServiceStartDateTime;
            ticket.ServiceEndDateTime = vm.ServiceEndDateTime;
            ticket.TicketComments = vm.TicketComments;
            ticket.ServiceComments = vm.ServiceComments;

            ticket.UserId = vm.UserId.Value;
            ticket.ContractId = vm.ContractId.Value;
            #endregion

            // The loaded ticket is written back under its own Id, not the posted one.
            ticketManager.Update(ticket.Id, ticket, false);

            // The audit entry uses the stored code, which this action never changes.
            ApplicationLog.AuditLog("Ticket " + ticket.Code + " autalizado no sistema.", 0);           

            return RedirectToAction("Index", "AppHome");
        }


        /// <summary>
        /// Renderiza a página de confirmação da deleção de um registro.
        /// </summary>
        /// <param name="id">Id do registro selecionado para deleção.</param>
        public ActionResult Delete(int id)
        {
            #region Verifica parâmetros de entrada e de segurança.
            // The confirmation page applies the same gate and shows the same fields as Details.
            Ticket ticket = ticketManager.GetById(id);

            if (ticket == null || !IsTicketAllowed(ticket))
                return RedirectToAction("DeletedData", "AppHome");
            #endregion

            TicketViewModel view = new TicketViewModel();
            #region Estabelecendo os valores da interface

            view.Id = ticket.Id;
            view.Code = ticket.Code;
            view.Priority = ticket.Priority;
            view.Status = ticket.Status;
            view.CustomerBranch = ticket.CustomerBranch;
            view.CustomerBranchName = ticket.CustomerBranchName;
            view.TicketDescription = ticket.TicketDescription;
            view.TicketOpenDateTime = ticket.TicketOpenDateTime;
            view.TicketDueDateTime = ticket.TicketDueDateTime;
            view.ServiceStartDateTime = ticket.ServiceStartDateTime;
            view.ServiceEndDateTime = ticket.ServiceEndDateTime;
            view.TicketComments = ticket.TicketComments;
            view.ServiceComments = ticket.ServiceComments;

            view.UserId = ticket.UserId;
            view.ContractId = ticket.ContractId;

            Contract cont = contractManager.GetById(ticket.ContractId);
            User user = userManager.GetById(ticket.UserId);

            view.ContractCode = cont.Code;
            view.Username = user.Username;

            view.TrackingString = TrackingString.GetObjectTrackingString(ticket);

            #endregion

            return View(view);
        }

        /// <summary>
        /// Efetua a deleção do registro selecionado pelo id.
        /// </summary>
        [HttpPost]
        public ActionResult Delete(TicketViewModel vm)
        {
            #region Verifica parâmetros de entrada e de segurança.
            // The ticket is reloaded and the access gate runs again before deletion, because the
            // posted Id comes from the form.
            Ticket ticket = ticketManager.GetById(vm.Id);

            if (ticket == null || !IsTicketAllowed(ticket))
                return RedirectToAction("DeletedData", "AppHome");
            #endregion

            // The deletion uses vm.Id, the same Id that was just loaded and checked.
            ticketManager.DeleteById(vm.Id);


            // The code was read before deletion, so it is still available for the audit message.
            ApplicationLog.AuditLog("OS " + ticket.Code + " removido do sistema.", 0);           


            return RedirectToAction("Index", "AppHome");
        }

        /// <summary>
        /// Realiza a troca da linguagem localize que deve ser usada.
        /// </summary>
        /// <param name="languageCode">Código da linguagem a ser colocada.</param>
        public ActionResult ChangeLanguage(string languageCode)
        {
            // After the session language changes, the caller returns to this controller's Index.
            SessionControl.ChangeApplicationLanguage(languageCode);

            return RedirectToAction("Index");
        }


        public ActionResult Logout()
        {
            // After the session ends, the caller is sent to the Index action of HomeController.
            SessionControl.EndSession();

            return RedirectToAction("Index", "Home");
        }
        public ActionResult ChangeCurrentModule(string moduleKey)
        {
            // The chosen module key is stored in the session, then the caller returns to Index.
            SessionControl.SetCurrentModule(moduleKey);

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Chamado quando uma sessão não existe ou é inválida.
        /// </summary>
        public ActionResult InvalidSession()
        {
            return View("InvalidSession");
        }

        /// <summary>
        /// Renderiza a página que informa que o dado não existe mais.
        /// </summary>
        public ActionResult DeletedData()
        {
            return View("DeletedData");
        }

        public ActionResult Exception(string exceptionMessage)
        {
            // The message arrives as a request parameter and is shown in the ExceptionError view
            // without further processing.
            ExceptionViewModel evm = new ExceptionViewModel();
            evm.ExceptionMessage = exceptionMessage;

            return View("ExceptionError", evm);
        }

        /// <summary>
        /// Renderiza uma página para que o usuário possa alterar a sua senha.
        /// </summary>
        public ActionResult ChangePassword()
        {
            // The form is loaded for the session user only, so no id is taken from the request. A
            // missing user redirects to DeletedData.
            UserManager manager = new UserManager();
            User user = manager.GetById(SessionControl.GetUserId());

            if (user == null)
                return RedirectToAction("DeletedData", "AppHome");

            DataViewModels.UserViewModel vm = new DataViewModels.UserViewModel();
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
            // EnterpriseId comes from the session, not from the user record. Password fields are
            // left empty in the form.
            vm.EnterpriseId = SessionControl.GetEnterpriseId();

            return View(vm);
        }

        /// <summary>
        /// Recebe os parametros da página de alteração de senha e efetua a alteração caso todos estejam corretos.
        /// </summary>
        [HttpPost]
        public ActionResult ChangePassword(DataViewModels.UserViewModel vm)
        {

            // Null password fields become empty strings, so an empty submission fails the length
            // rule rather than throwing.
            if (vm.Password == null)
                vm.Password = string.Empty;
            if(vm.PasswordConfirmation == null)
                vm.PasswordConfirmation = string.Empty;

            #region Validações

            // The password must have at least 4 characters and equal its confirmation. Both checks
            // run before the user is loaded.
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
            #endregion

            UserManager manager = new UserManager();
            // The user is reloaded by session id, so the Id posted in the form is not used to
            // choose whose password changes.
            User user = manager.GetById(SessionControl.GetUserId());

            if (user == null)
                return RedirectToAction("DeletedData", "AppHome");

            // The stored value is what GetCodedPassword returns for the entered text, not the text
            // itself. The change time is set to now and the expired flag is cleared.
            user.Password = MzAlmChecker.MzAlmChecker.GetCodedPassword(vm.Password);
            user.LastPasswordChange = DateTime.Now;
            user.PasswordExpired = false;

            // The audit entry names the user by Name and is written only after Update returns.
            manager.Update(user.Id, user, false);
            #region Processes Action Log Audit
            ApplicationLog.AuditLog("Troca de senha de usuário " + user.Name + ".", 0);
            #endregion

            return RedirectToAction("Index");
        }

    }
}
