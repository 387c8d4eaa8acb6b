/*
 * VAT code with a name, an active flag held as text and a decimal rate, extending
 * BaseOfflineObject.
 */
namespace VetWebApi.Models.Bill
{
    public class TaxType : BaseOfflineObject
    {
        public string acVATCode { get; set; }
        public string acName { get; set; }
        public string acActive { get; set; }
        public decimal anVAT { get; set; }
    }
}
