/*
 * Data shapes for a sales document. Move is the header and MoveCash is a payment line.
 * InvoiceWrapper bundles one Move with its fiscal records, payments, items, prints, animal-billing
 * links and the treatments behind it, so a whole document travels as one object.
 * CloseCashRegisterWrapper groups receipts with three report lists, and PantheonBusinessPremise
 * holds a premise's address, work time and fiscal device. The MaxLength and Required attributes
 * only take effect when a validator, such as ASP.NET model validation, runs over the object;
 * assigning a longer string does not fail by itself.
 */
using System.ComponentModel.DataAnnotations;
using System;
using System.Collections.Generic;
using VetWebApi.Models.Bill.New;
using VetWebApi.Models.Treatment;
using VetWebApi.Models.Treatment.New;

namespace VetWebApi.Models.Bill
{
    public class PantheonBusinessPremise
    {
        /// <summary>
        /// Validation rejects a workplace of 21 or more characters; a null value passes, because
        /// MaxLength skips null.
        /// </summary>
        [MaxLength(20)]
        public string acWorkPlace { get; set; }
        /// <summary>
        /// Nullable, so a missing start date stays null rather than becoming DateTime.MinValue.
        /// </summary>
        public DateTime? adStartDate { get; set; }
        [MaxLength(100)]
        public string acDesc { get; set; }
        [MaxLength(50)]
        public string anFiscalDevice { get; set; }
        [MaxLength(4)]
        public string acDocType { get; set; }
        public string acWorkTime { get; set; }
        public string acStreet { get; set; }
        public string acHouseNo { get; set; }
        public string acHouseNoAdd { get; set; }
        public string acPost { get; set; }
        public string acCity { get; set; }
        public string acMuncip { get; set; }
        public string acCloseType { get; set; }
        public string acNote { get; set; }
        public string acCadastralNumber { get; set; }
        public string acCadastralSectionNumber { get; set; }
        public string acMobile { get; set; }
        public string acMobileType { get; set; }

    }

    /// <summary>
    /// Groups the receipts of a register closure with three report lists; all four stay null unless
    /// they are filled.
    /// </summary>
    public class CloseCashRegisterWrapper
    {
        public IEnumerable<PosMoveReceipt> posMoveReceipt { get; set; }
        public IEnumerable<ReportItem> reportByPaymentType { get; set; }
        public IEnumerable<ReportItem> reportByPaymentTypeAndInvoice { get; set; }
        public IEnumerable<ReportItem> reportByTax { get; set; }
    }
    public class InvoiceWrapper
    {
        /// <summary>
        /// This explicit parameterless constructor is needed because declaring the Move constructor
        /// below removes the implicit one; without it, new InvoiceWrapper() and any serializer that
        /// needs a parameterless constructor would fail.
        /// </summary>
        public InvoiceWrapper()
        {

        }
        public Move move { get; set; }
        public IEnumerable<MoveFiscal> moveFiscalization { get; set; }
        public IEnumerable<MoveCash> moveCashItems { get; set; }
        /// <summary>
        /// The fully qualified name fixes the type to the one in VetWebApi.Models.Bill.New.
        /// </summary>
        public IEnumerable<VetWebApi.Models.Bill.New.MoveItemWrapper> moveItems { get; set; }
        public IEnumerable<MoveFiscalPrint> moveFiscalPrints { get; set; }
        public IEnumerable<LinkTreatmentAnimalBillingMoveItem> lnkAnimalBillingMoveItems { get; set; }
        public TreatmentWrapper treatmentData { get; set; }
        /// <summary>
        /// A List rather than an IEnumerable, so items can be added; it is separate from the single
        /// treatmentData.
        /// </summary>
        public List<TreatmentWrapper> consolidatedTreatments { get; set; }
        /// <summary>
        /// Sets only move; every collection stays null until it is assigned.
        /// </summary>
        public InvoiceWrapper(Move move)
        {
            this.move = move;
        }
    }

    public class Move
    {
        public int anQId { get; set; }
        /// <summary>
        /// A null, empty or whitespace key fails Required, and a 14-character key fails MaxLength.
        /// </summary>
        [MaxLength(13)]
        [Required]
        public string acKey { get; set; }
        [MaxLength(4)]
        public string acDocType { get; set; }
        public string acTreatment { get; set; }
        public DateTime? adDate { get; set; }
        [MaxLength(30)]
        public string acReceiver { get; set; }
        [MaxLength(3)]
        public string acPayMethod { get; set; }
        public string acDept { get; set; }
        /// <summary>
        /// Held as a string, unlike adDate, so no date format is enforced on this model.
        /// </summary>
        public string adDateVAT { get; set; }
        /// <summary>
        /// Decimal amounts keep base-ten values exact, so 0.10 + 0.20 is exactly 0.30.
        /// </summary>
        public decimal anForPay { get; set; }
        public decimal anVAT { get; set; }
        public decimal anValue { get; set; }
        public string anClerk { get; set; }
        [MaxLength(30)]
        public string acIssuer { get; set; }
        public decimal anDiscount { get; set; }
        public string acCurrency { get; set; }
        public string acFiscStatus { get; set; }
        public DateTime? adDateTimePrint { get; set; }
        public string acStorno { get; set; }
        public string acStornoFrom { get; set; }
        public string acClerkName { get; set; }
        /// <summary>
        /// Nullable ints, so null (not set) stays distinct from 0.
        /// </summary>
        public int? anRoundHead { get; set; }
        public int? anRoundItem { get; set; }

        
    }
    public class MoveCash
    {
        [MaxLength(13)]
        public string acKey { get; set; }
        [MaxLength(3)]
        public string acPayMethod { get; set; }
        public decimal anAmount { get; set; }
        public int anNo { get; set; }
        public int anQId { get; set; }
    }
}
