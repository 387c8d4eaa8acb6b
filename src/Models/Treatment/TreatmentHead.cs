/*
 * Describes a treatment document header with its animals, plus TreatmentHistoryData, a flat set of
 * identifiers with a year interval.
 */
namespace VetWebApi.Models.Treatment
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class TreatmentHead
    {
        public int anQID { get; set; }
        [MaxLength(13)]
        [Required]
        public string acKey { get; set; }
        public double anInsuranceCover { get; set; }
        public string acDocType { get; set; }

        /// <summary>
        /// Required rejects only a null sequence, so an empty list of animals still passes
        /// validation. The element type is the Models.Treatment TreatmentAnimal with its nested
        /// records.
        /// </summary>
        [Required(ErrorMessage = "List of animals is required")]
        public IEnumerable<TreatmentAnimal> treatmentAnimals { get; set; }
        public DateTime? adDate { get; set; }
        public string acSubject { get; set; }
        public string acVerifyStatus { get; set; }
        public int? anUserSupervising { get; set; }
        public string acVerifiedPrices { get; set; }

        [MaxLength(30)]
        public string acWarehouse { get; set; }

        public int anUserResp { get; set; }
        public string acNote { get; set; }
        public int anTreatmentType { get; set; }
        /// <summary>
        /// The header totals are ints, while per-line billing amounts are doubles, so fractional
        /// line amounts cannot be stored here without rounding or truncation.
        /// </summary>
        public int anValue { get; set; }
        public int anForPay { get; set; }
    }

    public class TreatmentHistoryData
    {
        public int key { get; set; }
        public string acAnimalID { get; set; }
        public int timeYearInterval { get; set; }
        public string acKey { get; set; }
        public int anNo { get; set; }
        public string acSubject { get; set; }
    }
}
