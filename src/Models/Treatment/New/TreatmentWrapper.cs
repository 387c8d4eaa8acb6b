/*
 * Treatment document shapes. TreatmentHead is the header, with a key, a type, a date, amounts and
 * a signature, and TreatmentWrapper joins one head with its per-animal wrappers. The attributes
 * state the checks a validator applies, and InvoiceWrapper holds TreatmentWrapper values to tie
 * treatments to an invoice.
 */
using System;
using System.Collections.Generic;

namespace VetWebApi.Models.Treatment.New
{
    public class TreatmentHead
    {
        public int anQID { get; set; }
        /// <summary>
        /// The key is required and limited to 13 characters, the same limit as Move.acKey.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(13)]
        public string acKey { get; set; }
        public double anInsuranceCover { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string acDocType { get; set; }
        /// <summary>
        /// Required on a nullable DateTime rejects null, so the date must be supplied even though
        /// the type allows null.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public DateTime? adDate { get; set; }
        public string acSubject { get; set; }
        public string acVerifyStatus { get; set; }
        public string acVerifiedPrices { get; set; }
        [System.ComponentModel.DataAnnotations.MaxLength(30)]
        public string acWarehouse { get; set; }
        public int anUserResp { get; set; }
        public string acUserRespName { get; set; }
        public string acNote { get; set; }
        public string acMoveKey { get; set; }
        public int anTreatmentType { get; set; }
        /// <summary>
        /// Decimal amounts; the rounding fields below differ in type: anRoundHead is int? and
        /// anRoundItem is double?.
        /// </summary>
        public decimal anForPay { get; set; }
        public decimal anVat { get; set; }
        public decimal anValue { get; set; }
        public decimal anRebate { get; set; }
        public decimal anVatBase { get; set; }
        public string acMoveDocType { get; set; }
        public int? anRoundHead { get; set; }
        public double? anRoundItem { get; set; }
        public byte[] acSignature { get; set; }
        public bool? abIsPayerPrsn3 { get; set; }
        public int? anUserSupervising { get; set; }
        public string acPrsn3 { get; set; }
        public string acCostDrv { get; set; }
        public string acDepartment { get; set; }
        /// <summary>
        /// Non-nullable, so it defaults to false.
        /// </summary>
        public bool abIsStorno { get; set; }
    }
    public class TreatmentWrapper
    {
        /// <summary>
        /// A null head fails validation with the message "TreatmentHeadIsRequired".
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "TreatmentHeadIsRequired")]
        public TreatmentHead treatmentHeadRoom { get; set; }
        /// <summary>
        /// Required only rejects null here: an empty animal list passes, so code reading animals
        /// cannot assume there is at least one entry.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "List of animals is required")]
        public IEnumerable<TreatmentAnimalWrapper> animals { get; set; }

        /// <summary>
        /// This explicit parameterless constructor is needed because the head constructor below
        /// removes the implicit one.
        /// </summary>
        public TreatmentWrapper()
        {

        }
        /// <summary>
        /// Sets only the head; animals stays null until assigned, and so fails the Required check.
        /// </summary>
        public TreatmentWrapper(TreatmentHead head)
        {
            this.treatmentHeadRoom = head;
        }

    }
}
