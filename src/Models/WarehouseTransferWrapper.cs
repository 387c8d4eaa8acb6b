/*
 * Groups one transfer line with its serial-number entries, plus the wrapper's own anQId.
 */
using System.Collections.Generic;

namespace VetWebApi.Models
{

    public class WarehouseTransferWrapper : BaseOfflineObject
    {
        public TransferItem transferItem { get; set; }
        public IEnumerable<TransferItemSerialNo> transferItemSerialNo { get; set; }
    }
}
