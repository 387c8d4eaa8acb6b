/*
 * Carries one prescription issued for an animal, with its numbering, medicine details and insert
 * and change audit fields; it derives from BaseOfflineObject.
 */
namespace VetWebApi.Models.Prescription
{
    using System;

    public class AnimalsPrescription : BaseOfflineObject
    {
        public string acAnimalID { get; set; }
        public string acKey { get; set; }
        public Nullable<DateTime> adDate { get; set; }
        public string acPrescription { get; set; }
        /// <summary>
        /// The number is held twice, once as a nullable int beside its year and once as a string,
        /// so code reading one form must not assume the other is filled.
        /// </summary>
        public Nullable<int> anPrescriptionNo { get; set; }
        public Nullable<int> anYear { get; set; }
        public string acPrescriptionNo { get; set; }
        public Nullable<DateTime> adTimeIns { get; set; }
        public Nullable<int> anUserIns { get; set; }
        public Nullable<DateTime> adTimeChg { get; set; }
        public Nullable<int> anUserChg { get; set; }
        public string acMedicineName { get; set; }
        public string acLabel { get; set; }
        public string acIssuingOrder { get; set; }
        public string acStatement { get; set; }
        public string acUserResp { get; set; }
        public Nullable<int> anWaitingPeriodDays { get; set; }
    }
}
