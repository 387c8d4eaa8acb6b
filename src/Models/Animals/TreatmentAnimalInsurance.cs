/*
 * Insurance entry stored under key acKey and line anNo, with policy details, a participation
 * percentage and a validity range.
 */
using System;

namespace VetWebApi.Models.Animals
{
    public class TreatmentAnimalInsurance : BaseOfflineObject
    {
        public string acKey { get; set; }
        public int anNo { get; set; }
        public string acId { get; set; }
        public string acInsurance { get; set; }
        public string acInsuranceNo { get; set; }
        public double anParticipationPerc { get; set; }
        public string acInsuranceIdent { get; set; }
        /// <summary>
        /// These non-nullable dates default to DateTime.MinValue when unset.
        /// </summary>
        public DateTime adValidTo { get; set; }
        public DateTime adValidFrom { get; set; }
    }
}
