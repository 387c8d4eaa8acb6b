/*
 * Receipt header for printing: document key and type, optional document and print times, total to
 * pay, user, receiver, key number, currency and a type string.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Bill
{
    public class PosMoveReceipt
    {
        [MaxLength(13)]
        public string acKey { get; set; }
        [MaxLength(4)]
        public string acDocType { get; set; }
        public DateTime? adDate { get; set; }
        public DateTime? adDateTimePrint { get; set; }
        public decimal anForPay { get; set; }
        public string acUserId { get; set; }
        public string acReceiver { get; set; }
        public string anKeyNum { get; set; }
        public string acCurrency { get; set; }
        public string type { get; set; }
    }
}
