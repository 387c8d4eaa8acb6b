/*
 * Serial-number part of a transfer line, with its own quantity and an optional due date.
 */
using System;

namespace VetWebApi.Models
{
   public class TransferItemSerialNo : BaseOfflineObject
    {
        public string acIdent { get; set; }
        public decimal anQty { get; set; }
        public string acSerialNo { get; set; }
        public DateTime? adDateDue  { get; set; }
    }
}
