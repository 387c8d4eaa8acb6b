/*
 * One line of a closure: a name, two keys of up to 13 characters, an amount held as a double, a
 * line number, a payment method and a note.
 */
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Register
{
    public class CashRegItem
    {
        public string acName { get; set; }
        [MaxLength(13)]
        public string acKey { get; set; }
        [MaxLength(13)]
        public string acLnkKey { get; set; }
        public double anAmount { get; set; }
        public int anNo { get; set; }
        public string acPayMethod { get; set; }
        public string acNote { get; set; }
    }
}
