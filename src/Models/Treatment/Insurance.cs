/*
 * Holds one insurance entry of a treatment, with its participation percentage and an optional
 * validity window.
 */
namespace VetWebApi.Models.Treatment
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class Insurance
    {
        /// <summary>
        /// The 13-character limit equals the one on acKey in TreatmentHead and TreatmentAnimal, and
        /// Required rejects a null or empty key.
        /// </summary>
        [MaxLength(13)]
        [Required]
        public string acKey { get; set; }
        public int anNo { get; set; }
        [MaxLength(30)]
        public string acInsurance { get; set; }
        [MaxLength(30)]
        public string acInsuranceNo { get; set; }
        public decimal anParticipationPerc { get; set; }
        [MaxLength(16)]
        public string acInsuranceIdent { get; set; }
        public string acVatCode { get; set; }
        public Nullable<DateTime> adValidTo { get; set; }
        public Nullable<DateTime> adValidFrom { get; set; }
        public string acServiceTypeInsuranceSubject1 { get; set; }
    }
}
