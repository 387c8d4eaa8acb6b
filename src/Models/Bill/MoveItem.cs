/*
 * One line of a document under acKey and anNo, with an optional link to another line, item ident
 * and name, quantity, unit, price, VAT code and rate, rebate, amounts and pack count.
 */
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Bill
{
    public class MoveItem
    {
        [MaxLength(13)]
        public string acKey { get; set; }
        public int anNo { get; set; }
        [MaxLength(13)]
        public string acLnkKey { get; set; }
        public int anLnkNo { get; set; }
        public string acIdent { get; set; }
        [MaxLength(80)]
        public string acName { get; set; }
        /// <summary>
        /// Quantities and amounts use decimal, avoiding binary rounding in money arithmetic.
        /// </summary>
        public decimal anQty { get; set; }
        [MaxLength(3)]
        public string acUM { get; set; }
        public decimal anPrice { get; set; }
        [MaxLength(2)]
        public string acVATCode { get; set; }
        public decimal anRebate { get; set; }
        public decimal anVAT { get; set; }
        public int anQId { get; set; }
        public decimal anVatAmount { get; set; }
        public decimal anForPay { get; set; }
        public decimal anVatBase { get; set; }
        public decimal anPriceExlVAT { get; set; }
        public string insuranceItem { get; set; }
        public int anPack { get; set; }
    }
}
