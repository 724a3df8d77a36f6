/*
 * Screen model for a license. It records the enterprise identifier and host fingerprint the
 * license is bound to, the processor counts, and the module name. It also holds the range of
 * product versions covered, a concurrent-user limit and an expiry date.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace MzServiceTicker.DataViewModels
{
    public class LicenseViewModel
    {
        public int Id { get; set; }
        public string EnterpriseEIN { get; set; }
        public string HostComputerHexFingerPrint { get; set; }
        public int NumLogicalProcessors { get; set; }
        public int NumProcessorCores { get; set; }
        public string ModuleName { get; set; }
        /// <summary>
        /// The First and Last pairs bound the version range, with major and minor numbers kept in
        /// separate properties.
        /// </summary>
        public int FirstProductMajorVersion { get; set; }
        public int LastProductMajorVersion { get; set; }
        public int FirstProductMinorVersion { get; set; }
        public int LastProductMinorVersion { get; set; }
        public int MaxConcurrentUsers { get; set; }
        /// <summary>
        /// ExpirationDate is a string, not a DateTime, so no date parsing or validation happens in
        /// this model.
        /// </summary>
        public string ExpirationDate { get; set; }

        public string TrackingString { get; set; }
    }
}
