/*
 * Per-document reporting line: a key of up to 13 characters, a name, an amount and an optional
 * base.
 */
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Bill
{
    /// <summary>
    /// For reporting purposes
    /// </summary>
    public class ReportItem
    {
        [MaxLength(13)]
        public string acKey { get; set; }
        public string name { get; set; }
        public decimal anAmount { get; set; }
        public decimal? anBase { get; set; }
    }
}
