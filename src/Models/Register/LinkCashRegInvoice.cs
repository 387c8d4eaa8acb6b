/*
 * An invoice tied to a closure, with two keys of up to 13 characters, a receiver and a payable
 * amount held as a double; both dates are non-nullable and read DateTime.MinValue when unset.
 */
using System.ComponentModel.DataAnnotations;
using System;

namespace VetWebApi.Models.Register
{
    public class LinkCashRegInvoice
    {
        [MaxLength(13)]
        public string acKey { get; set; }
        [MaxLength(13)]
        public string acLnkKey { get; set; }
        public DateTime adDate { get; set; }
        public DateTime adDateTimePrint { get; set; }
        public string acReceiver { get; set; }
        public double anForPay { get; set; }
    }
}
