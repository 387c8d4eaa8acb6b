/*
 * Wraps a sequence of WarehouseTransferWrapper items as one BaseOfflineObject payload.
 */
namespace VetWebApi.Models.WarehouseTransfer
{
    using System.Collections.Generic;

    public class WarehouseTransferList : BaseOfflineObject
    {
        public IEnumerable<WarehouseTransferWrapper> idents { get; set; }
    }
}
