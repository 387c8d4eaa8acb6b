/*
 * Item model keyed by acIdent. It holds naming and classification, prices, VAT, stock and
 * warehouse data, serial and due-date data, a series of string-typed flags, waiting periods in
 * days, and cost, department and formula fields. Prices, stock and VAT use decimal. Most waiting
 * periods and flag-like integers are nullable, so a missing value stays distinct from 0.
 */
using VetWebApi.Repository;

namespace VetWebApi.Models
{
    public class Ident : BaseOfflineObject
    {
        public string acIdent { get; set; }
        public string acName { get; set; }
        public string acSetOfItem { get; set; }
        public string acClassif { get; set; }
        public string acClassif2 { get; set; }
        /// <summary>
        /// Sale price, discount and retail price are stored as separate values, and nothing in this
        /// class derives one from another.
        /// </summary>
        public decimal anSalePrice { get; set; }
        public decimal anDiscount { get; set; }
        public decimal anRetailPrice { get; set; }
        public string acUm { get; set; }
        public decimal anStock { get; set; }
        public int anWarrenty { get; set; }
        public string acVatCode { get; set; }
        public decimal anVat { get; set; }
        public string acWarehouse { get; set; }
        public string acSerialNo { get; set; }
        /// <summary>
        /// The due date is held as a string here, whereas TransferItemSerialNo uses a nullable
        /// DateTime.
        /// </summary>
        public string acDateDue { get; set; }
        public string ifStock { get; set; }
        public string acSemen { get; set; }
        public string acVacc { get; set; }
        public string acEvta { get; set; }
        public string acMed { get; set; }
        public string acIns { get; set; }
        public string acDogPass { get; set; }
        public string acDogChip { get; set; }
        public string acHumanMed { get; set; }
        public string acSemenPig { get; set; }
        public string acDescr { get; set; }
        public string acTechProcedure { get; set; }
        /// <summary>
        /// General waiting periods in days. Null means no value was supplied, which differs from a
        /// period of 0 days.
        /// </summary>
        public int? anWaitingMilkDays { get; set; }
        public int? anWaitingMeatDays { get; set; }
        public int? anWaitingOrgansDays { get; set; }
        public int? abTransferWaitTime { get; set; }
        public string acVATCodeReduced { get; set; }
        public decimal anVATReduced { get; set; }
        public decimal anMaxRebate { get; set; }
        /// <summary>
        /// Integer flag kept nullable. The per-animal-group periods below sit beside the general
        /// periods above.
        /// </summary>
        public int? abIsWaitingByFormType { get; set; }
        public int? anWaitingMilkDaysCattle { get; set; }
        public int? anWaitingMeatDaysCattle { get; set; }
        public int? anWaitingOrgansDaysCattle { get; set; }
        public int? anWaitingMilkDaysSmallCattle { get; set; }
        public int? anWaitingMeatDaysSmallCattle { get; set; }
        public int? anWaitingOrgansDaysSmallCattle { get; set; }
        public int? anWaitingMeatDaysPigs { get; set; }
        public int? anWaitingOrgansDaysPigs { get; set; }
        public int? anWaitingMeatDaysPoultry { get; set; }
        public int? anWaitingOrgansDaysPoultry { get; set; }
        public int? anWaitingMeatDaysEquine { get; set; }
        public int? anWaitingOrgansDaysEquine { get; set; }
        public int? anWaitingMilkDaysEquine { get; set; }
        public int? anWaitingEggsDays { get; set; }
        public int? anWaitingHoneyDays { get; set; }
        public int? anWaitingEggsDaysPoultry { get; set; }
        public int? anWaitingHoneyDaysBees { get; set; }
        public string acCostDrv { get; set; }
        public string acDept { get; set; }
        public string acFormula { get; set; }
        /// <summary>
        /// Unlike the string-typed flags above, this flag is a non-nullable bool and defaults to
        /// false.
        /// </summary>
        public bool abMedicineIPH { get; set; }
        public string acBullBreed { get; set; }

    }
}
