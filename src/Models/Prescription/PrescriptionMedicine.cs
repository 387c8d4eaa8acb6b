/*
 * Describes a medicine entry for prescriptions, with its label, issuing order, active flag and
 * insert and change audit fields; it derives from BaseOfflineObject.
 */
namespace VetWebApi.Models.Prescription
{
    using System;

    public class PrescriptionMedicine : BaseOfflineObject
    {
        public string acMedicineName { get; set; }

        public string acIssuingOrder { get; set; }

        public string acLabel { get; set; }

        public string acPrescription { get; set; }

        /// <summary>
        /// Unlike the nullable audit fields, this flag is a plain bool and defaults to false.
        /// </summary>
        public bool abIsActive { get; set; }

        public Nullable<DateTime> adTimeIns { get; set; }

        public Nullable<int> anUserIns { get; set; }

        public Nullable<DateTime> adTimeChg { get; set; }

        public Nullable<int> anUserChg { get; set; }
    }
}
