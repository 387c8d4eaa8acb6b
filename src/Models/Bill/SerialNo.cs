/*
 * Stock of one serial number of an item in a warehouse, with acFree text, an optional sequence
 * number and due date, extending BaseOfflineObject.
 */
using System;

namespace VetWebApi.Models.Bill
{
    /// <summary>
    /// Model for serial numbers and stock
    /// </summary>
    public class SerialNo : BaseOfflineObject
    {
        public string acWarehouse { get; set; }
        public string acIdent { get; set; }
        public string acSerialNo { get; set; }
        public string acFree { get; set; }
        public decimal anStock { get; set; }
        public int? anSeqNo { get; set; }
        public DateTime? adDateDue { get; set; }
    }
}
