/*
 * Screen model that links a user to a contract within an enterprise. It carries display texts for
 * both sides, contract code options for the picker, a soft-delete flag and audit fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace MzServiceTicker.DataViewModels
{
    public class UserContractViewModel
    {
        public int Id { get; set; }
        public int EnterpriseId { get; set; }
        public int UserId { get; set; }
        
        /// <summary>
        /// ContractId is the chosen value, while UserUsername, ContractCode and ContractName are
        /// display texts for the ids.
        /// </summary>
        public int ContractId { get; set; }
        public string UserUsername { get; set; }
        public string ContractCode { get; set; }
        public string ContractName { get; set; }

        public List<SelectListItem> ContractCodes { get; set; }

        public bool Deleted { get; set; }
        /// <summary>
        /// These four audit properties carry the names TrackingString.GetObjectTrackingString reads
        /// by reflection.
        /// </summary>
        public string CreatedBy { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string LastChangedBy { get; set; }
        public DateTime LastChangeDateTime { get; set; }
        public string TrackingString { get; set; }
    }
}
