/*
 * One treatment history row with date, status, department, responsible user name and amount due;
 * the amount is a double here, while TreatmentHead keeps anForPay as an int.
 */
namespace VetWebApi.Models.Treatment
{
    using System;

    public class OwnerTreatmentHistory
    {
        public string acKey { get; set; }
        public DateTime? adDate { get; set; }
        public string acStatus { get; set; }
        public string acSubject { get; set; }
        public string acDept { get; set; }
        public string acNote { get; set; }
        public string acUserRespName { get; set; }
        public double anForPay { get; set; }

    }
}
