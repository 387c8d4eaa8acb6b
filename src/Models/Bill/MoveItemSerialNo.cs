/*
 * Serial entry for a document line: key and line number, a one-character type, serial text, ident,
 * quantity, optional due date and pack.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Bill
{
    public class MoveItemSerialNo
    {
        [MaxLength(13)]
        public string acKey { get; set; }
        public int anNo { get; set; }
        [MaxLength(1)]
        public string acType { get; set; }
        public string acSerialNo { get; set; }
        public string acIdent { get; set; }
        public decimal anQty { get; set; }
        public DateTime? adDateDue { get; set; }
        public int anPack { get; set; }
    }
}
