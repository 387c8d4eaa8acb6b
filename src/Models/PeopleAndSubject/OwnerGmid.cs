/*
 * Data shapes for owners, cost drivers and veterinarians. Owner holds a person or company record
 * with address, contact, tax and opt-in fields, and OwnerGmid is a shorter record that carries a
 * GMID value. DebtCheck carries one debt amount and CostDriver one cost driver row. Veterinarian
 * gathers one worker's settings for documents, numbering, rounding, fiscal printing and
 * insemination certificates. LinkItemToVet and Veterinarian derive from BaseOfflineObject and
 * carry whatever it declares besides their own fields. None of these classes holds logic or checks
 * values.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.PeopleAndSubject
{
    public class OwnerGmid
    {
        public string acSubject { get; set; }
        public string acGmid { get; set; }
        public string acAddress { get; set; }
        public string acPost { get; set; }
        public string acContact { get; set; }
        public string acActive { get; set; }
        public string acNote { get; set; }
        public int anQId { get; set; }
        /// <summary>
        /// Non-nullable stamps, so a missing time reads DateTime.MinValue.
        /// </summary>
        public DateTime adTimeIns { get; set; }
        public DateTime adTimeChg { get; set; }
    }

    public class DebtCheck
    {
        /// <summary>
        /// A float keeps about seven significant digits, so an amount like 12345.67 is stored only
        /// approximately; the other amounts in these models use decimal.
        /// </summary>
        public float anDebtAmount { get; set; }
    }

    public class CostDriver
    {
        public string acCostDrv { get; set; }
        public string acName { get; set; }
        public string acClassif { get; set; }
        public string acStatus { get; set; }
        public string acDept { get; set; }
        public string acSuprCostDrv { get; set; }
        public int anQId { get; set; }
    }

    /// <summary>
    /// The user ids and anQId are nullable and can be null, while both time stamps are non-nullable
    /// and default to DateTime.MinValue.
    /// </summary>
    public class LinkItemToVet : BaseOfflineObject
    {
        public string acType { get; set; }
        public string acClassif { get; set; }
        public string acClassif2 { get; set; }
        public string acNote { get; set; }
        public int? anUserIns { get; set; }
        public int? anUserChg { get; set; }
        public DateTime adTimeIns { get; set; }
        public DateTime adTimeChg { get; set; }
        public int? anQId { get; set; }
    }

    public class Owner
    {

        public string acSubject { get; set; }
        public string acName { get; set; }
        public string acSurname { get; set; }
        public string acStreet { get; set; }
        public string acPhone { get; set; }
        public string acEmail { get; set; }
        /// <summary>
        /// A nullable int: null when no number is given, and text such as letters cannot be stored
        /// in it.
        /// </summary>
        public int? anHouseNo { get; set; }
        public string acHouseNoPref { get; set; }
        public string acCountry { get; set; }
        public string acCurrency { get; set; }
        public string acAddress { get; set; }
        /// <summary>
        /// An int that defaults to 0, so a missing distance reads as 0.
        /// </summary>
        public int anKm { get; set; }
        public string acActive { get; set; }
        public string acPost { get; set; }
        public string acPostName { get; set; }
        public string acMunicipCode { get; set; }
        public string acMunicipName { get; set; }
        public DateTime? adBDay { get; set; }
        public string acIdentityNo { get; set; }
        public string acRSBAInDistriktBuyer { get; set; }
        /// <summary>
        /// The opt-in flags are nullable ints rather than bools, so null, 0 and 1 stay three
        /// distinct states.
        /// </summary>
        public int? abPhone1OptIn { get; set; }
        public int? abPhone2OptIn { get; set; }
        public string acNote { get; set; }
        public string acFax { get; set; }
        public int? abMailOptIn { get; set; }
        public string acGMID { get; set; }
        public string acVATCodePrefix { get; set; }
        public string acCode { get; set; }
        public string acRegNo { get; set; }
        public string acWayOfSale { get; set; }
        public string acPIN { get; set; }
        public string acPINCodePrefix { get; set; }
        public int anQId { get; set; }
        public string acMunicipality { get; set; }
        public string acDept { get; set; }
        public string acWarehouse { get; set; }
        public string acNaturalPerson { get; set; }
        public string acPayer { get; set; }
        /// <summary>
        /// Holds an int, unlike the string ac fields around it, and defaults to 0.
        /// </summary>
        public int acIsHidden { get; set; }
        public string acPlaceCode { get; set; }
        public string acBuyer { get; set; }
    }
    public class Veterinarian : BaseOfflineObject
    {
        public string acWorker { get; set; }
        public string acAnimalRequiredFields { get; set; }
        public int anUserId { get; set; }
        public int? anVetID { get; set; }
        public string acDept { get; set; }
        public string acIDCode { get; set; }
        public string acCompamyCode { get; set; }
        public string acIssueWarehouse { get; set; }
        public string acMobileInvWarehouse { get; set; }
        public string acVetenerianCode { get; set; }
        /// <summary>
        /// The last-number counters are ints, so an unset counter reads 0.
        /// </summary>
        public int anLastInvoNo { get; set; }
        public string acDocTypeMobileInv { get; set; }
        public string acDocTypeTreatment { get; set; }
        public int anWarehouseID { get; set; }
        public int anLastTreatNo { get; set; }
        public int anFiscalNumber { get; set; }
        public string acFiscalDevice { get; set; }
        /// <summary>
        /// This and the other rounding settings (anRoundValue and the four nullable RoundDec and
        /// RoundValueOC fields) are stored separately; the nullable ones stay null when unset
        /// instead of 0.
        /// </summary>
        public int roundDec { get; set; }
       
        public string acOurCompany { get; set; }
        public string acCompanyPrtTextA { get; set; }
        public string acCompanyPrtTextB { get; set; }
        public string acCompanyPin { get; set; }
        public string acVetenerianPin { get; set; }
        /// <summary>
        /// An int?, so it holds whole percents only: 12.5 cannot be stored here, while
        /// anDutyPercent below is decimal? and can hold it.
        /// </summary>
        public int? anDutyPercentSmallPractice { get; set; }
        public string acDutyIdentSmallPractice { get; set; }
        public string acCashDocType { get; set; }
        /// <summary>
        /// A nullable decimal, unlike the int counters, so it can be null and can hold fractions.
        /// </summary>
        public decimal? anLastCashRegNo { get; set; }
        public int anCurrentYear { get; set; }
        public string acStockInMinus { get; set; }
        public string acWorkPlace { get; set; }
        public string acEvidence { get; set; }
        public string acAutoInvoSerialNo { get; set; }
        public string acCurrency { get; set; }
        public string acFiscalMark1 { get; set; }
        public string acFiscalMark2 { get; set; }
        public int anTaxPayer { get; set; }
        public string acFirmTown { get; set; }
        /// <summary>
        /// Three separate int lengths; nothing here checks them against each other or against the
        /// key fields.
        /// </summary>
        public int anDocKeyLenYear { get; set; }
        public int anDocKeyLenDocType { get; set; }
        public int anDocKeyLenNumber { get; set; }
        public string acAllPaymet { get; set; }
        public string acPayMethod { get; set; }
        public string acIncludedPaymet { get; set; }
        public string acDocTypeIssue { get; set; }
        public int anLastDeliveryNo { get; set; }
        public string acFiscalServer { get; set; }
        public int anRoundValue { get; set; }
        public int anVetInsemPigGONumTo { get; set; }
        public int anVetRptInsemPigGONumTo { get; set; }
        /// <summary>
        /// The Last values are ints that default to 0, while the Next values are nullable, so an
        /// unset next number is null and not 0.
        /// </summary>
        public int InsemPigGOLast { get; set; }
        public int InsemRptPigGOLast { get; set; }
        public int? InsemPigGONext { get; set; }
        public int? InsemRptPigGONext { get; set; }
        /// <summary>
        /// These four certificate numbers are strings, so leading zeros and letters are kept.
        /// </summary>
        public string anRptInsemCertNumPig { get; set; }
        public string anInsemCertNumPig { get; set; }
        public string anInsemCertNum { get; set; }
        public string anRptInsemCertNum { get; set; }
        public int anVetInsemGONumTo { get; set; }
        public int anVetRptInsemGONumTo { get; set; }
        public int InsemGoLast { get; set; }
        public int InsemRptGoLast { get; set; }
        public int? InsemGoNext { get; set; }
        public int? InsemRptGoNext { get; set; }
        public int? RoundDecInvoice { get; set; }
        public int? RoundDecIusse { get; set; }
        public int? RoundValueOCDecInvoice { get; set; }
        public int? RoundValueOCDecIusse { get; set; }
        public string acForeigner { get; set; }
        /// <summary>
        /// Device flags are nullable ints: null, 0 and 1 are distinct.
        /// </summary>
        public int? abIsDeviceActive { get; set; }
        public int? abDeviceExists { get; set; }
        /// <summary>
        /// Byte arrays hold raw binary and are null when absent; common JSON serializers write them
        /// as base64 text.
        /// </summary>
        public byte[] acSignature{ get; set; }
        public byte[] acCompanyImage { get; set; }
        public string acDocTypeName { get; set; }
        public string acAllowZeroTotal { get; set; }
        public string acInsemPrefix { get; set; }
        public string acRptInsemPrefix { get; set; }
        public string acChangeTaxForMPC { get; set; }
        public string acVetDocTypeTransfer { get; set; }
        public string acVetWarehouseTransfer { get; set; }
        public int anLastWarehouseTransferNo { get; set; }
        public string acDutyIdent { get; set; }
        public decimal? anDutyPercent { get; set; }
        public string acInsuranceSubject1 { get; set; }
        public int anAnimalCategoryBullQId { get; set; }
        public int anAnimalCategoryHeiferQId { get; set; }
        public int anAnimalCategoryCowQId { get; set; }
        public int anAnimalCategoryCowMonths { get; set; }
        public string acEmailBody { get; set; }
        public string acInvoiceNote { get; set; }
        public string acInvoiceDefNote { get; set; }
        public string acIssueNote { get; set; }
        public string acIssueDefNote { get; set; }
        public string acTreatmentNote { get; set; }
        public string acTreatmentDefNote { get; set; }
        /// <summary>
        /// An int flag that defaults to 0.
        /// </summary>
        public int abPrintMobileInsemSeparately { get; set; }
        public string acCostDrvVet { get; set; }
        public string acCompanyOIB { get; set; }
        public string acTransferIdentsNoQty { get; set; }
        public string acUPNRFCode { get; set; }
        public string acIBAN { get; set; }
        public string NPZiro { get; set; }
        public string acAddress { get; set; }
        public string acPost { get; set; }
        /// <summary>
        /// These bool flags default to false, unlike the int? flags, which default to null.
        /// </summary>
        public bool abInsemCalvingDateRequired { get; set; }
        public bool abInsemCalvDestinyRequired { get; set; }
        public string acAutomaticallyBillByPackets { get; set; }
        public string acLocalization { get; set; }       
        
    }
}
