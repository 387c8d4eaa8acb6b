/*
 * Catalogue entry for a vaccine: its identifiers, its active, default and export flags, and a
 * period given by anPeriod together with acPeriodType.
 */
namespace VetWebApi.Models.Treatment
{
    using System;

    public class VaccinationType
    {
        public int anQId { get; set; }
        public string acVacID { get; set; }        
        public string acName { get; set; }        
        public string acVacIdent { get; set; }        
        public bool abIsActive { get; set; }        
        public bool abIsDefault { get; set; }        
        public bool abExport { get; set; }        
        public string acIdentName { get; set; }        
        public int anPeriod { get; set; }        
        /// <summary>
        /// The default quantity is optional, unlike the non-nullable period count.
        /// </summary>
        public Nullable<int> anQty { get; set; }        
        public string acPeriodType { get; set; }        
        public string acIdentTax { get; set; }
    }
}
