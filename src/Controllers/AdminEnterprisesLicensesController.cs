/*
 * MVC controller that shows installed licenses. Each stored license code is decoded by
 * MzAlmChecker.GetLicenseInfo against this machine's fingerprint. The decoded fields, not the
 * stored record, fill the LicenseViewModel. Index lists only the codes that decode, ordered by
 * Code; Details shows one license and redirects to DeletedData when it does not decode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MzAlmChecker;
using MzServiceTickerModel;
using MzServiceTickerBusiness;
using MzServiceTicker.DataViewModels;
using MzServiceTicker.Infrastructure.BusinessObject;

namespace MzServiceTicker.Controllers
{
    public class AdminEnterprisesLicensesController : Controller
    {
        private LicenseManager licenseManager = new LicenseManager();
        /// <summary>
        /// Computed each time the controller is constructed and passed to every GetLicenseInfo call
        /// that instance makes.
        /// </summary>
        private string computerFingerprint = MzAlmChecker.MzAlmChecker.GetComputerFingerprint();

        public ActionResult Index()
        {
            // Listar todos data
            List<License> licenseList = licenseManager.List().OrderBy(record => record.Code).ToList<License>();

            // Creating the view model
            List<LicenseViewModel> licenseViewModelList = new List<LicenseViewModel>();
            foreach (var license in licenseList)
            {
                string enterpriseEin;
                string hostComputerHexFingerPrint;
                // Out parameters filled by GetLicenseInfo; they are read only when it returns
                // true.
                int numLogicalProcessors;
                int numProcessorCores;
                string moduleName;
                int firstProductMajorVersion;
                int lastProductMajorVersion;
                int firstProductMinorVersion;
                int lastProductMinorVersion;
                int maxConcurrentUsers;
                DateTime expirationDate;

                // A code that fails to decode is left out of the list with no message, so the page
                // can show fewer licenses than are stored.
                if (MzAlmChecker.MzAlmChecker.GetLicenseInfo(license.Code, this.computerFingerprint,
                                                             out enterpriseEin, out hostComputerHexFingerPrint,
                                                             out numLogicalProcessors, out numProcessorCores,
                                                             out moduleName, out firstProductMajorVersion,
                                                             out lastProductMajorVersion, out firstProductMinorVersion,
                                                             out lastProductMinorVersion, out maxConcurrentUsers,
                                                             out expirationDate))
                {
                    LicenseViewModel vm = new LicenseViewModel();
                    // Id comes from the stored record; the other fields come from the decoded
                    // code.
                    vm.Id = license.Id;
                    vm.EnterpriseEIN = enterpriseEin;
                    vm.HostComputerHexFingerPrint = hostComputerHexFingerPrint;
                    vm.NumLogicalProcessors = numLogicalProcessors;
                    vm.NumProcessorCores = numProcessorCores;
                    vm.ModuleName = moduleName;
                    vm.FirstProductMajorVersion = firstProductMajorVersion;
                    vm.LastProductMajorVersion = lastProductMajorVersion;
                    vm.FirstProductMinorVersion = firstProductMinorVersion;
                    vm.LastProductMinorVersion = lastProductMinorVersion;
                    vm.MaxConcurrentUsers = maxConcurrentUsers;
                    // An expiration equal to noon on 1 January 1980 is shown as Perpetual. Any
                    // other date is formatted with DateTime.ToString under the current culture.
                    if (expirationDate == new DateTime(1980, 1, 1, 12, 0, 0))
                    {
                        vm.ExpirationDate = "Perpetual";
                    }
                    else
                    {
                        vm.ExpirationDate = expirationDate.ToString();
                    }

                    // Built from the stored License, the only source besides Id that is not the
                    // decoded code.
                    vm.TrackingString = TrackingString.GetObjectTrackingString(license);

                    licenseViewModelList.Add(vm);
                }
            }

            return View(licenseViewModelList);
        }

        /// <summary>
        /// Looks up one license by id and fills the same view model that Index builds for each row.
        /// </summary>
        public ActionResult Details(int id)
        {
            // List
            License license = licenseManager.GetById(id);

            string enterpriseEin;
            string hostComputerHexFingerPrint;
            int numLogicalProcessors;
            int numProcessorCores;
            string moduleName;
            int firstProductMajorVersion;
            int lastProductMajorVersion;
            int firstProductMinorVersion;
            int lastProductMinorVersion;
            int maxConcurrentUsers;
            DateTime expirationDate;

            // Unlike Index, a code that does not decode redirects to the DeletedData page instead
            // of being skipped.
            if (!MzAlmChecker.MzAlmChecker.GetLicenseInfo(license.Code, this.computerFingerprint,
                                                          out enterpriseEin, out hostComputerHexFingerPrint,
                                                          out numLogicalProcessors, out numProcessorCores, 
                                                          out moduleName, out firstProductMajorVersion, 
                                                          out lastProductMajorVersion, out firstProductMinorVersion,
                                                          out lastProductMinorVersion, out maxConcurrentUsers, 
                                                          out expirationDate))
            {
                return RedirectToAction("DeletedData", "AppHome");
            }

            // Filling the view model
            LicenseViewModel vm = new LicenseViewModel();
            vm.Id = license.Id;
            vm.EnterpriseEIN = enterpriseEin;
            vm.HostComputerHexFingerPrint = hostComputerHexFingerPrint;
            vm.NumLogicalProcessors = numLogicalProcessors;
            vm.NumProcessorCores = numProcessorCores;
            vm.ModuleName = moduleName;
            vm.FirstProductMajorVersion = firstProductMajorVersion;
            vm.LastProductMajorVersion = lastProductMajorVersion;
            vm.FirstProductMinorVersion = firstProductMinorVersion;
            vm.LastProductMinorVersion = lastProductMinorVersion;
            vm.MaxConcurrentUsers = maxConcurrentUsers;
            // Uses the same Perpetual rule as Index.
            if (expirationDate == new DateTime(1980, 1, 1, 12, 0, 0))
            {
                vm.ExpirationDate = "Perpetual";
            }
            else
            {
                vm.ExpirationDate = expirationDate.ToString();
            }
            
            vm.TrackingString = TrackingString.GetObjectTrackingString(license);

            return View(vm);
        }
    }
}
