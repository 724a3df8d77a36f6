/*
 * Serves the admin pages for contracts, each of which belongs to one enterprise. Index renders an
 * enterprise picker, and the contract grid for the chosen enterprise is loaded separately through
 * IndexList as a partial view. Create and Edit run the same chain of name and code checks on the
 * posted view model and re-render the form with one model error on the first failure. On success
 * they persist through ContractManager, write an audit log entry and redirect to Index with the
 * enterprise id. Details, Edit and Delete send the user to the DeletedData page when the contract
 * id no longer resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;



 
using System.Web.Mvc;

 
using MzServiceTickerBusiness;

using MzServiceTickerModel;


using MzServiceTicker.DataViewModels;

using MzServiceTicker.Infrastructure.BusinessObject;
using MzDataAccess;
using MzServiceTicker.Infrastructure;
using MzServiceTicker.Infrastructure.Session;


namespace MzServiceTicker.Controllers
{
    /// <summary>
    /// Derives directly from Controller, so it does not inherit the members of BaseController that
    /// the log controllers use.
    /// </summary>
    public class AdminContractsContractsController : Controller
    {
        // Managers
        ContractManager contractManager = new ContractManager();
        /// <summary>
        /// Used only by Index to fill the enterprise picker; contractManager above serves every
        /// other action.
        /// </summary>
        EnterpriseManager enterpriseManager = new EnterpriseManager();

        public ActionResult Index(int? idSelectedEnterprise)
        {
            // No where or order filter is passed to the manager; sorting by Name happens in
            // memory, so the picker lists enterprises alphabetically.
            List<Enterprise> enterprises = enterpriseManager.List(null, null, null).OrderBy(record => record.Name).ToList();
            // Map To viewModel
            List<SelectListItem> selectListItems = new List<SelectListItem>();
            foreach (var record in enterprises)
            {
                SelectListItem viewModel = new SelectListItem();
                viewModel.Text = record.Name;
                // SelectListItem.Value is a string, so the numeric Id is converted here.
                viewModel.Value = record.Id.ToString();
                selectListItems.Add(viewModel);
            }

            EnterpriseSelectorViewModel _selector = new EnterpriseSelectorViewModel();
            _selector.Enterprises = selectListItems;
            // Carries the id sent by the redirects at the end of Create, Edit and Delete, or null
            // when the page is opened without it.
            _selector.idSelectedEnterprise = idSelectedEnterprise;
            return View(_selector);
        }


        public ActionResult IndexList(int? idSelectedEnterprise)
        {
            // Filter System
            if (!idSelectedEnterprise.HasValue) return null;

            // Without a selected enterprise the action has already returned null and no partial is
            // rendered; otherwise the query orders contracts by Code ascending.
            DataOrderByFilter dataOrderByFilter = new DataOrderByFilter();
            dataOrderByFilter.AddFilterItem("Code", DataOrderByFilter.DataOrderByFilterDirection.Ascending);

            // No where filter is passed, so every contract is loaded and the enterprise
            // restriction is applied in memory by the loop below.
            List<Contract> list = contractManager.List(null, null, dataOrderByFilter);

			// Map To viewModel
            List<ContractViewModel> vewModelList = new List<ContractViewModel>();
            foreach(var record in list)
            {
                // The null test is always true here because of the early return; the query's Code
                // order is kept, so codes AB01 and AB02 appear in that order.
                if (record.EnterpriseId == idSelectedEnterprise && idSelectedEnterprise != null)
                {
                    ContractViewModel viewModel = new ContractViewModel();
                    viewModel.Id = record.Id;
                    viewModel.Name = record.Name;
                    viewModel.Description = record.Description;
                    viewModel.Code = record.Code;
                    viewModel.EnterpriseId = record.EnterpriseId;
                    vewModelList.Add(viewModel);
                }
            }

            // Rendered as the IndexList partial view, which has no layout of its own.
            return PartialView("IndexList", vewModelList);
        }

		public ActionResult Details(int id)
        {
            Contract record = contractManager.GetById(id);
            // A contract removed since the link was rendered leads to DeletedData instead of a
            // null dereference below.
            if (record == null) return RedirectToAction("DeletedData", "AppHome");
            else
            {
			    ContractViewModel viewModel = new ContractViewModel();
                    viewModel.Id = record.Id;
                    viewModel.Name = record.Name;
                    viewModel.Description = record.Description;
                    viewModel.Code = record.Code;
                    viewModel.EnterpriseId = record.EnterpriseId;
                // Only Details fills TrackingString, built from the loaded record; Edit and Delete
                // leave it unset.
                viewModel.TrackingString = TrackingString.GetObjectTrackingString(record);
                return View(viewModel);
            }
        }
		
        public ActionResult Create(int idSelectedEnterprise)
        {
            ContractViewModel viewModel = new ContractViewModel();
            // The new contract belongs to the enterprise passed in here; POST Create reads it back
            // from vm.EnterpriseId.
            viewModel.EnterpriseId = idSelectedEnterprise;
            return View(viewModel);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one error shows at a
        /// time: spaces in Name, spaces in Code, Name over 32, Name under 4, Code over 32, Code
        /// under 4, duplicate name, duplicate code.
        /// </summary>
        [HttpPost]
        public ActionResult Create(ContractViewModel vm)
        {
            // Null fields become empty strings so Contains and Length below cannot throw; an empty
            // Name then fails the minimum-length check, since 0 is less than 4.
            if (vm.Name == null) vm.Name = String.Empty;
            if (vm.Code == null) vm.Code = String.Empty;
            // Contains Spaces
            if (vm.Name.Contains(" "))
            {
                // Only the space character is tested, so tabs pass; a Name of "Main Site" is
                // rejected here before any length check runs.
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Name") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.ContainSpaces"));
                return View(vm);
            }
            if (vm.Code.Contains(" "))
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Code") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.ContainSpaces"));
                return View(vm);
            }
            // Maximum Size
            if (vm.Name.Length > 32)
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Name") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            // Minimum Size
            if (vm.Name.Length < 4)
            {
                // Both bounds are inclusive: a Name of 4 or 32 characters passes, while "Abc" with
                // 3 fails here.
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Name") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }
            // Maximum Size
            if (vm.Code.Length > 32)
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Code") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            // Minimum Size
            if (vm.Code.Length < 4)
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Code") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }

            // Verify if the Name already exists
			List<Contract> list = contractManager.List(null, null, null);
            // One load of all contracts serves both uniqueness tests. Names must be unique only
            // within the same enterprise and are compared with case-sensitive ==, so "Alpha" and
            // "alpha" can coexist.
            if (list.Any(record => record.Name == vm.Name && record.EnterpriseId == vm.EnterpriseId))
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetErrorMessage("ContractAlreadyExists"));
                return View(vm);
            }

            // Verify if the Code already exists
            if (list.Any(record => record.Code == vm.Code))
            {
                // Codes, unlike names, are compared against contracts of every enterprise, so a
                // code used by one enterprise is refused for all others.
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetErrorMessage("ContractCodeInUse"));
                return View(vm);
            }           

            Contract record = new Contract();
            record.Name = vm.Name;
            record.Description = vm.Description;
            record.Code = vm.Code;
            record.EnterpriseId = vm.EnterpriseId;

            // The session's username is passed along with the record; the audit message that
            // follows is built from the record's Code.
            contractManager.Create(record, SessionControl.GetUsername());
            ApplicationLog.AuditLog("Contrato " + record.Code + " criado no sistema.", 0);
            // Passing the enterprise id back means Index receives the same idSelectedEnterprise
            // that the contract was created under.
            return RedirectToAction("Index", "AdminContractsContracts", new { idSelectedEnterprise = vm.EnterpriseId });
        }

        //
        // GET: /Contracts/Edit/5
        public ActionResult Edit(int id)
        {
            Contract record = contractManager.GetById(id);
            if (record == null) return RedirectToAction("DeletedData", "AppHome");

            ContractViewModel viewModel = new ContractViewModel();
            viewModel.Id = record.Id;
            viewModel.Name = record.Name;
            viewModel.Description = record.Description;
            viewModel.Code = record.Code;
            viewModel.EnterpriseId = record.EnterpriseId;
            return View(viewModel);
        }

        //
        // POST: /Contracts/Edit/5
        [HttpPost]
        public ActionResult Edit(ContractViewModel vm)
        {
            // The stored record is loaded before validation, so a missing contract redirects first
            // and the update starts from stored values rather than from the form.
            Contract record = contractManager.GetById(vm.Id);
            // Verify data existance
            if (record == null) return RedirectToAction("DeletedData", "AppHome");

            // Same null handling and the same space and 4-to-32 length checks as POST Create, in
            // the same order.
            if (vm.Name == null) vm.Name = String.Empty;
            if (vm.Code == null) vm.Code = String.Empty;
            // Contains Spaces
            if (vm.Name.Contains(" "))
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Name") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.ContainSpaces"));
                return View(vm);
            }
            if (vm.Code.Contains(" "))
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Code") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.ContainSpaces"));
                return View(vm);
            }
            // Maximum Size
            if (vm.Name.Length > 32)
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Name") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            // Minimum Size
            if (vm.Name.Length < 4)
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Name") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }
            // Maximum Size
            if (vm.Code.Length > 32)
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Code") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            // Minimum Size
            if (vm.Code.Length < 4)
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetMessage("Object.Contract.Code") + ":" + MzCommon.MessageHandler.MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }


			// Verify if the Code already exists
			List<Contract> list = contractManager.List(null, null, null);
            // Edit makes no name-uniqueness test; the code test skips the contract's own Id, so
            // resubmitting an unchanged code passes.
            if (list.Any(contract => contract.Code == vm.Code && contract.Id != vm.Id))
            {
                ModelState.AddModelError("", MzCommon.MessageHandler.MessageGetter.GetErrorMessage("ContractCodeInUse"));
                return View(vm);
            }

            // Update Data
            record.Description = vm.Description;
            // Only Description and Code are copied onto the stored record; Name and EnterpriseId
            // keep their stored values whatever the form sent.
            record.Code = vm.Code;
            // Update is given the stored record's Id, which equals vm.Id because the record was
            // loaded by it.
            contractManager.Update(record.Id, record);

            ApplicationLog.AuditLog("Contrato " + record.Code + " alterado no sistema: ", 0);
            // The redirect uses the posted EnterpriseId, not the one on the stored record.
            return RedirectToAction("Index", "AdminContractsContracts", new { idSelectedEnterprise = vm.EnterpriseId });
        }

        public ActionResult Delete(int id)
        {
            Contract record = contractManager.GetById(id);
            // Only shows the contract for confirmation; nothing is removed until the POST action.
            if (record == null) return RedirectToAction("DeletedData", "AppHome");
            ContractViewModel viewModel = new ContractViewModel();
            viewModel.Id = record.Id;
            viewModel.Name = record.Name;
            viewModel.Description = record.Description;
            viewModel.Code = record.Code;
            viewModel.EnterpriseId = record.EnterpriseId;
            return View(viewModel);
        }

        //
        // POST: /Contracts/Delete/5
        [HttpPost]
		public ActionResult Delete(ContractViewModel vm)
        {
            Contract record = contractManager.GetById(vm.Id);
            if (record == null) return RedirectToAction("DeletedData", "AppHome");
            // The record was read before DeleteById so its Code is still at hand for the audit
            // message after deletion.
            contractManager.DeleteById(vm.Id);
            ApplicationLog.AuditLog("Contrato " + record.Code + " removido do sistema.", 0);
            // As in Edit, the enterprise for the redirect comes from the posted model.
            return RedirectToAction("Index", "AdminContractsContracts", new { idSelectedEnterprise = vm.EnterpriseId });
        }
    }
}
