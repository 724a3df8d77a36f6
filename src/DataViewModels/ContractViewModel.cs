/*
 * Screen model for one contract record, with its enterprise, a soft-delete flag and audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace MzServiceTicker.DataViewModels
{
    /// <summary>
    /// contrato estandar de la aplicacion
    /// </summary>
    public class ContractViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public int EnterpriseId { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// CreatedBy, CreateDateTime, LastChangedBy and LastChangeDateTime are the property names
        /// TrackingString.GetObjectTrackingString reads by reflection, so a contract model meets
        /// its needs.
        /// </summary>
        public string CreatedBy { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string LastChangedBy { get; set; }
        public DateTime LastChangeDateTime { get; set; }
        public string TrackingString { get; set; }
    }
}
