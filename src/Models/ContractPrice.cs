/*
 * Contract price for a subject and ident over a date range, with a price, three rebate fields, a
 * sale price and a formula. adDateEnd is nullable, so a row can have no end date, while
 * adDateStart always holds a value.
 */
using System;

namespace VetWebApi.Models
{
    public class ContractPrice
    {

        public string acSubject { get; set; }
        public string acIdent { get; set; }
        public string acInvoInOut { get; set; }
        public DateTime adDateStart { get; set; }
        public DateTime? adDateEnd { get; set; }
        public decimal anPrice { get; set; }
        public decimal anRebate { get; set; }
        public decimal anRebate2 { get; set; }
        public decimal anRebate3 { get; set; }
        public decimal anSalePrice { get; set; }
        public string acFormula { get; set; }
        public string acWayOfCalcDist { get; set; }


    }
}
