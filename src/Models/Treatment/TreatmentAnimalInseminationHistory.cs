/*
 * Defines the per-animal part of a treatment and the records attached to it. TreatmentAnimal is
 * the aggregate: it carries its own anQID, acKey and anNo, and holds at most one
 * repeat-insemination record, one insemination record and one state record, plus sequences of
 * vaccinations and billing lines. Each of those child records repeats the acKey and anNo fields.
 * The other types are side records: used certificate numbers, waiting-time settings for an item,
 * billing serial numbers and an insemination history row. All of them only hold data, and their
 * MaxLength and Required attributes take effect only when DataAnnotations validation runs.
 */
namespace VetWebApi.Models.Treatment
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using VetWebApi.Models.Bill;

    public class InseminationUsedNumbers
    {
        /// <summary>
        /// anType is a string despite its an prefix, and the certificate number beside it is an
        /// int.
        /// </summary>
        public string anType { get; set; }
        public int anInsemCertNum { get; set; }
    }

    public class SetItemVET
    {
        public int anQId { get; set; }
        public int anItemQId { get; set; }
        /// <summary>
        /// The transfer flag is an int, not a bool, and the three waiting periods are nullable, so
        /// an item can leave any of them unset.
        /// </summary>
        public int abTransferWaitTime { get; set; }
        public int? anWaitingMilkDays { get; set; }
        public int? anWaitingMeatDays { get; set; }
        public int? anWaitingOrgansDays { get; set; }
    }

    public class TreatmentAnimal
    {
        public int anQID { get; set; }
        [MaxLength(13)]
        public string acKey { get; set; }
        public int anNo { get; set; }
        [MaxLength(20)]
        public string acAnimalID { get; set; }
        public string acName { get; set; } // animal name
        public string acBillingType { get; set; }

        /// <summary>
        /// Each nested record is a single object that may be null when the animal has no such data;
        /// vaccinations and billings are sequences.
        /// </summary>
        public TreatmentAnimalRptInsemination rptInsemination { get; set; }

        public TreatmentAnimalInsemination insemination { get; set; }

        public TreatmentAnimalState animalState { get; set; }

        public IEnumerable<TreatmentAnimalVaccination> animalVaccination { get; set; }

        public IEnumerable<TreatmentAnimalBilling> animalBillings { get; set; }
    }

    public class TreatmentAnimalBilling
    {
        public int anQID { get; set; }

        [MaxLength(13)]
        public string acKey { get; set; }
        public int anNo { get; set; }
        public int anSubNo { get; set; }
        [MaxLength(16)]
        public string acIdent { get; set; }
        [MaxLength(80)]
        public string acName { get; set; }
        /// <summary>
        /// Price and sale price are decimal, while quantity, rebate, VAT and the computed amounts
        /// are double, so code that mixes them needs explicit conversions between the two types.
        /// </summary>
        public double? anQty { get; set; }
        public decimal? anPrice { get; set; }
        public double? anRebate { get; set; }
        [MaxLength(2)]
        public string acVatCode { get; set; }
        public double? anVat { get; set; }
        public double? anVatBase { get; set; }
        public double? anVatAmount { get; set; }
        public double? anForPay { get; set; }
        public double? anValue { get; set; }
        public double? anRebateValue { get; set; }
        public double? anInsuranceValue { get; set; }
        public decimal? anSalePrice { get; set; }
        public string acUm { get; set; }
        public int? anPack { get; set; }
        /// <summary>
        /// isPackage and abMedicineIPV are plain bools, so a value left out of the input stays
        /// false.
        /// </summary>
        public bool isPackage { get; set; }
        public string acCostDrv { get; set; }
        public string acDept { get; set; }
        public DateTime? adIdentDateTime { get; set; }
        public bool abMedicineIPV { get; set; }
    }

    /// <summary>
    /// Extends MoveItemSerialNo with anSubNo, the same sub-number field that TreatmentAnimalBilling
    /// carries.
    /// </summary>
    public class TreatmentAnimalBillingSerialNo : MoveItemSerialNo
    {
        [Required]
        public int anSubNo { get; set; }
    }

    public class TreatmentAnimalInsemination
    {
        // primary key and foreign key values - given by system
        public int anQID { get; set; }

        public string acKey { get; set; }
        public int anNo { get; set; }

        // data sets by user

        public int anInsemCertNum { get; set; }

        [MaxLength(30)]
        public string acInsemGMid { get; set; }

        [MaxLength(1)]
        public string acInsemCowCalf { get; set; } // A/C
        
        [MaxLength(1)]
        public string acInsemIsBullMother { get; set; } // A/N

        [MaxLength(20)]
        public string acInsemRepNum { get; set; }

        public string acInsemBullName { get; set; }

        public string acInsemBullID { get; set; }

        public string acInsemSemSerNo { get; set; }

        /// <summary>
        /// The inseminator can be given by anInsemInseminatorID, by anUserInsemInseminatorID and by
        /// a free-text name further down, and all three are optional.
        /// </summary>
        public int? anInsemInseminatorID { get; set; }

        public int? anInsemRutHours { get; set; }

        [MaxLength(1)]
        public string acInsemRutType { get; set; } // Natural heat - S     Asisted - I

        /// <summary>
        /// Fertility-disturbance and abortus codes allow two characters; the other coded answers
        /// allow one.
        /// </summary>
        [MaxLength(2)]
        public string acInsemFertDisturb { get; set; }
        public DateTime? adInsemCalvingDate { get; set; }

        [MaxLength(1)]
        public string acInsemCalvingCourse { get; set; }

        /// <summary>
        /// The calving number is a non-nullable int, so an unset value reads as 0, unlike the
        /// nullable per-outcome calf counts below.
        /// </summary>
        public int anInsemCalvNum { get; set; }

        [MaxLength(1)]
        public string acInsemCalvSex { get; set; }

        [MaxLength(2)]
        public string acInsemAbortus { get; set; }

        [MaxLength(1)]
        public string acInsemCalvDestiny { get; set; } // A N

        public DateTime? adDate { get; set; }
        public int? anBillNo { get; set; }
        public int? anPack { get; set; }

        public int? anDataFormType { get; set; }

        /// <summary>
        /// Calves are counted per sex and per condition in separate nullable fields, and nothing
        /// here ties their totals to anInsemCalvNum.
        /// </summary>
        public int? anInsemCalvMale { get; set; }
        public int? anInsemCalvFemale { get; set; }
        public int? anInsemCalvUnknown { get; set; }
        public int? anInsemCalvWeak { get; set; }
        public int? anInsemCalvDead { get; set; }
        public int? anInsemCalvNormal { get; set; }
        public int? anInsemCalvSpacek { get; set; }

        /// <summary>
        /// acCustomBullData holds a single character, and the same field appears on the
        /// repeat-insemination record.
        /// </summary>
        [MaxLength(1)]
        public string acCustomBullData { get; set; }

        public string acInsemPrefix { get; set; }
        public string acInsemNote { get; set; }
        public string acInsemInseminatorName { get; set; }
        public int? anUserInsemInseminatorID { get; set; }
        public string acInsemBullBreed { get; set; }
    }

    /// <summary>
    /// A history row keeps the certificate number as a string, while TreatmentAnimalInsemination
    /// and InseminationUsedNumbers hold it as an int, so comparing them needs a conversion.
    /// </summary>
    public class TreatmentAnimalInseminationHistory
    {
        public int anQId { get; set; }
        public string anInsemCertNum { get; set; }
        public string acAnimalID { get; set; }
        public DateTime? adInsemCalvingDate { get; set; }
        public DateTime? adDate { get; set; }
    }

    public class TreatmentAnimalRptInsemination
    {
        public int anQID { get; set; }
        public string acKey { get; set; }
        public int anNo { get; set; }

        /// <summary>
        /// Every number here is nullable, so a repeat record can exist with no certificate,
        /// insemination or inseminator set.
        /// </summary>
        public int? anRptInsemCertNum { get; set; }
        public int? anRptInsemInsemNo { get; set; }
        public int? anRptInsemCertNumFirst { get; set; }
        public int? anRptInsemInseminatorID { get; set; }

        [MaxLength(30)]
        public string acRptInsemGMId { get; set; }

        [MaxLength(50)]
        public string acRptInsemBullName { get; set; }

        [MaxLength(20)]
        public string acRptInsemBullID { get; set; }

        [MaxLength(20)]
        public string acRptInsemRepNum { get; set; }

        public string acRptInsemSemSerNo { get; set; }

        [MaxLength(1)]
        public string acRptInsemPregnancy { get; set; } // Yes - A  No - N

        [MaxLength(2)]
        public string acRptInsemFertDisturb { get; set; }

        [MaxLength(2)]
        public string acRptInsemTreatment { get; set; }
        public int? anBillNo { get; set; }
        public int? anPack { get; set; }

        public int? anDataFormType { get; set; }

        [MaxLength(1)]
        public string acCustomBullData { get; set; }
        public string acRptInsemPrefix { get; set; }
        public string acRptInsemNote { get; set; }
        public string acRptInsemInseminatorName { get; set; }
        public string acRptInsemBullBreed { get; set; }
        public DateTime? adDate { get; set; } // Treatment Date
        public int? anRptUserInsemInseminatorID { get; set; }
        public DateTime? adRptInsemDateFirst { get; set; }
    }

    public class TreatmentAnimalState
    {
        public int anQID { get; set; }
        public string acKey { get; set; }
        public int anNo { get; set; }

        /// <summary>
        /// The five clinical free-text fields are each capped at 8000 characters; acWaitingNote has
        /// no limit.
        /// </summary>
        [MaxLength(8000)]
        public string acAnamnesis { get; set; }

        [MaxLength(8000)]
        public string acDiagnosis { get; set; }

        [MaxLength(8000)]
        public string acGuidelines { get; set; }

        public double? anStatusTemperature { get; set; }
        public double? anStatusPulse { get; set; }
        public double? anStatusBreath { get; set; }

        [MaxLength(8000)]
        public string acStatusNote { get; set; }

        [MaxLength(8000)]
        public string acClinicalExaminationNotes { get; set; }

        public double? anStatusWeight { get; set; }
        /// <summary>
        /// Each waiting period is a nullable double day count paired with a nullable date, for
        /// milk, meat, organs, eggs and honey. The two values of a pair are stored separately, and
        /// nothing here derives one from the other.
        /// </summary>
        public double? anWaitingMilkDays { get; set; }
        public double? anWaitingMeatDays { get; set; }

        public double? anWaitingOrgansDays { get; set; }
        public DateTime? adWaitingMilk { get; set; }
        public DateTime? adWaitingMeat { get; set; }

        public string acWaitingNote { get; set; }

        public DateTime? adWaitingOrgans { get; set; }
        public DateTime? adDate { get; set; }
        public int anStateSubNo { get; set; }
        public DateTime? adStateDateTime { get; set; }
        /// <summary>
        /// anWaitingAddDays is a plain int and defaults to 0 when it is not supplied.
        /// </summary>
        public int anWaitingAddDays { get; set; }
        public double? anWaitingEggsDays { get; set; }
        public DateTime? adWaitingEggs { get; set; }
        public double? anWaitingHoneyDays { get; set; }
        public DateTime? adWaitingHoney { get; set; }
    }

    public class TreatmentAnimalVaccination
    {
        // FK/PK
        public int anQID { get; set; }
        public string acKey { get; set; }
        public int anNo { get; set; }

        public DateTime? adDate { get; set; }
        /// <summary>
        /// The period count and acPeriodType appear together as in VaccinationType, but here the
        /// count is nullable.
        /// </summary>
        public int? anPeriod { get; set; }
        public string acVacID { get; set; }
        public string acVacIdent { get; set; }
        /// <summary>
        /// Quantity is a non-nullable double here, while VaccinationType keeps its default quantity
        /// as a nullable int.
        /// </summary>
        public double anQty { get; set; }
        public int? anBillNo { get; set; }
        public string acPeriodType { get; set; }
        public DateTime? adNextVaccDate { get; set; }
        public int? anPack { get; set; }
    }
}
