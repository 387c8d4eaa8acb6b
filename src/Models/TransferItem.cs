/*
 * One transfer line: item ident and name, quantity, value, unit and VAT, with all amounts in
 * decimal.
 */
namespace VetWebApi.Models
{
    public class TransferItem : BaseOfflineObject
    {
        public string acIdent { get; set; }
        public string acName { get; set; }
        public decimal anQty { get; set; }
        public decimal anValue { get; set; }
        public string acUM { get; set; }
        public decimal anVat { get; set; }
    }
}
