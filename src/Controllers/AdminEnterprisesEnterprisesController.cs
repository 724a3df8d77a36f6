/*
 * MVC controller for administering enterprises: list, edit, create and delete, each mapping by
 * hand between the stored Enterprise and EnterpriseViewModel. Each action is preceded by
 * BaseController's session check, which redirects instead when the session is not valid. Edit and
 * Create replace null fields with empty strings, check lengths in a fixed order and return the
 * form with the first failure as a model error. Successful changes are written through the shared
 * EnterpriseManager, audited, and followed by a redirect to Index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MzServiceTickerModel;
using MzServiceTicker.DataViewModels;
using MzServiceTickerBusiness;
using MzCommon.MessageHandler;
using MzServiceTicker.Infrastructure;
using MzServiceTicker.Infrastructure.BusinessObject;
using MzServiceTicker.Infrastructure.Session;

namespace MzServiceTicker.Controllers
{
    public class AdminEnterprisesEnterprisesController : BaseController
    {
        /// <summary>
        /// One manager per controller instance, shared by all the actions of that instance.
        /// </summary>
        private EnterpriseManager enterpriseManager = new EnterpriseManager();

        //
        // GET: /AdminEnterprisesEnterprises/
        public ActionResult Index()
        {
            // Listar todos data
            List<Enterprise> enterpriseList = enterpriseManager.List();

            // Creating the view model
            List<EnterpriseViewModel> viewModelList = new List<EnterpriseViewModel>();
            // Each stored enterprise becomes one row, in the order the manager lists them.
            foreach (var record in enterpriseList)
            {
                EnterpriseViewModel viewModel = new EnterpriseViewModel();
                viewModel.Id = record.Id;
                viewModel.EIN = record.EIN;
                viewModel.Name = record.Name;
                viewModel.Description = record.Description;
                viewModel.Enabled = record.Enabled;
                viewModel.TrackingString = TrackingString.GetObjectTrackingString(record);
                viewModelList.Add(viewModel);
            }

            return View(viewModelList);
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            Enterprise enterprise = enterpriseManager.GetById(id);
            // A record that cannot be found, for example one deleted in the meantime, sends the
            // user to the DeletedData page instead of showing an empty form.
            if (enterprise == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }
            

            // Filling the view model
            EnterpriseViewModel vm = new EnterpriseViewModel();
            vm.Id = enterprise.Id;
            vm.EIN = enterprise.EIN;
            vm.Name = enterprise.Name;
            vm.Description = enterprise.Description;
            vm.Enabled = enterprise.Enabled;
            vm.TrackingString = TrackingString.GetObjectTrackingString(enterprise);
            return View(vm);
        }

        [HttpPost]
        public ActionResult Edit(EnterpriseViewModel vm)
        {
            // Nulls become empty strings so the Length checks below cannot throw; an empty field
            // then fails the minimum length check.
            if (vm.EIN == null)
            {
                vm.EIN = string.Empty;
            }
            if (vm.Name == null)
            {
                vm.Name = string.Empty;
            }
            if (vm.Description == null)
            {
                vm.Description = string.Empty;
            }

            // Only the first failed rule is reported. Example: Name "abc" passes the 32 limit but
            // fails the minimum of 4, and the form returns before EIN or Description are checked.
            if (vm.Name.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.Name") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            if (vm.Name.Length < 4)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.Name") + ":" + MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }
            
            if (vm.EIN.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.EIN") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            if (vm.EIN.Length < 4)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.EIN") + ":" + MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }

            // Description has only an upper limit of 256 characters and may be empty.
            if (vm.Description.Length > 256)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.Description") + ":" + MessageGetter.GetMessage("Object.MaxLenght256"));
                return View(vm);
            }

            // List
            Enterprise enterprise = enterpriseManager.GetById(vm.Id);
            if (enterprise == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }
            // tratamento do objeto
            enterprise.EIN = vm.EIN;
            enterprise.Name = vm.Name;
            enterprise.Description = vm.Description;
            enterprise.Enabled = vm.Enabled;
            // Save
            enterpriseManager.Update(vm.Id, enterprise, true);

            ApplicationLog.AuditLog("Empresa " + enterprise.Name + " alterados no sistema", 0);

            // When the edited enterprise is the one held in the session, its data is reloaded so
            // the session reflects the new values.
            if (enterprise.Id == SessionControl.GetEnterpriseId())
            {
                SessionControl.LoadSessionEnterpriseData(enterprise);
            }

            return RedirectToAction("Index");
        }

        public ActionResult Create()
        {
            // Filling the view model
            EnterpriseViewModel vm = new EnterpriseViewModel();
            return View(vm);
        }

        [HttpPost]
        public ActionResult Create(EnterpriseViewModel vm)
        {
            // Configurando Variables com + segurança
            if (vm.Name == null)
            {
                vm.Name = string.Empty;
            }
            if (vm.EIN == null)
            {
                vm.EIN = string.Empty;
            }
            if (vm.Description == null)
            {
                vm.Description = string.Empty;
            }

            // Create also rejects names that contain a space, a rule that Edit does not apply.
            if (vm.Name.Contains(' '))
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.Name") + ":" + MessageGetter.GetMessage("Object.ContainSpaces"));
                return View(vm);
            }
            if (vm.Name.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.Name") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            if (vm.Name.Length < 4)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.Name") + ":" + MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }

            if (vm.EIN.Length > 32)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.EIN") + ":" + MessageGetter.GetMessage("Object.MaxLenght32"));
                return View(vm);
            }
            if (vm.EIN.Length < 4)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.EIN") + ":" + MessageGetter.GetMessage("Object.MinLenght4"));
                return View(vm);
            }
            if (vm.Description.Length > 256)
            {
                ModelState.AddModelError("", MessageGetter.GetMessage("Object.Enterprise.Description") + ":" + MessageGetter.GetMessage("Object.MaxLenght256"));
                return View(vm);
            }

            // The EIN must be unique. It is compared with == against every stored enterprise, so
            // the match is exact and case-sensitive.
            List<Enterprise> enterprises = enterpriseManager.List();
            if (enterprises.Any(record => record.EIN == vm.EIN))
            {
                ModelState.AddModelError("", MessageGetter.GetErrorMessage("EnterpriseAlreadyExists"));
                return View(vm);
            }

            // Only the four form fields are set; the Id is not taken from the view model.
            Enterprise enterprise = new Enterprise();
            enterprise.Name = vm.Name;
            enterprise.EIN = vm.EIN;
            enterprise.Description = vm.Description;
            enterprise.Enabled = vm.Enabled;
            // The session's username is passed along with the new record.
            enterpriseManager.Create(enterprise, SessionControl.GetUsername());

            ApplicationLog.AuditLog("Empresa " + enterprise.Name + " criada no sistema.", 0);

            return RedirectToAction("Index", "AdminEnterprisesEnterprises");
        }

        /// <summary>
        /// Shows the delete confirmation form; a record that cannot be found redirects the same way
        /// Edit does.
        /// </summary>
        public ActionResult Delete(int id)
        {
            // List
            Enterprise enterprise = enterpriseManager.GetById(id);
            if (enterprise == null)
            {
                return RedirectToAction("DeletedData", "AppHome");
            }

            // Filling the view model
            EnterpriseViewModel vm = new EnterpriseViewModel();
            vm.Id = enterprise.Id;
            vm.Name = enterprise.Name;
            vm.EIN = enterprise.EIN;
            vm.Description = enterprise.Description;
            vm.Enabled = enterprise.Enabled;
            return View(vm);
        }

        [HttpPost]
        public ActionResult Delete(EnterpriseViewModel vm)
        {
            // Delete
            enterpriseManager.DeleteById(vm.Id);

            ApplicationLog.AuditLog("Empresa " + vm.Name + " removida do sistema.", 0);

            return RedirectToAction("Index", "AdminEnterprisesEnterprises");
        }
    }
}
