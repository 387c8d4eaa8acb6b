/*
 * Reads item data for the mobile app, mostly as Dapper queries filtered on adTimeChg between the
 * sync window's bounds, each on its own connection that is disposed before the result is returned.
 * Item lists come from the table function fVT_GetMobileIdents for a warehouse.
 * GetItemPriceCalculated chains three reads (the vet for the device, the item in that vet's
 * invoice warehouse, and the department's current contract price) and then computes a total for
 * the quantity.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using VetWebApi.Models;
using VetWebApi.Models.Bill;
using VetWebApi.Models.PeopleAndSubject;
using VetWebApi.Models.Treatment;

namespace VetWebApi.Repository.Document
{
    /// <summary>
    /// Items (idents) with stock, serial numbers and price data for the offline app, and the price
    /// of one item for a vet's device. The sync lists hold the rows changed inside the sync window.
    /// </summary>
    public class IdentRepository : BaseRepository
    {
        public IdentRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        /// <summary>
        /// Items of one warehouse (every warehouse when acWarehouse is null) changed inside the sync
        /// window, read through fVT_GetMobileIdents.
        /// </summary>
        public List<Ident> GetAllIdentsOfflineFromFunction(string acWarehouse, SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // BETWEEN includes both bounds, so a row stamped exactly at timeFromSync or
                // timeToSync is returned.
                return conn.Query<Ident>("SELECT * FROM dbo.fVT_GetMobileIdents(@acWarehouse) WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync",
                    new { acWarehouse, syncTime.timeFromSync, syncTime.timeToSync }).ToList();
            }
        }

        public List<Ident> GetAllWarehouseIdentsFromFunction(string acWarehouse)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // Same function without the time filter: the warehouse's full item list, whatever
                // the change time.
                return conn.Query<Ident>("SELECT * FROM dbo.fVT_GetMobileIdents(@acWarehouse)", new { acWarehouse }).ToList();
            }
        }

        public List<SerialNo> GetSerialNumbersOffline(SyncTime syncTime, string acWarehouse)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // Unlike the item read, acWarehouse = @acWarehouse never matches NULL, so a null
                // warehouse returns no serial numbers.
                return conn.Query<SerialNo>(@"SELECT anQId, acWarehouse, acIdent, acSerialNo, acFree, anStock, anSeqNo, adDateDue FROM tHE_StockSerialNo
                                              WHERE acWarehouse = @acWarehouse AND adTimeChg BETWEEN @timeFromSync AND @timeToSync",
                    new { acWarehouse, syncTime.timeFromSync, syncTime.timeToSync }).ToList();
            }
        }

        public List<SetItemType> GetAllISetItemTypeOffline(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // syncTime itself is the parameter object, so Dapper takes @timeFromSync and
                // @timeToSync from its properties of the same names.
                return conn.Query<SetItemType>("SELECT anQId, acSetOfItem, acType, acName FROM tHE_SetItemType WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync", syncTime).ToList();
            }
        }

        public List<SetProdSt> GetAllIProdStOffline(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                return conn.Query<SetProdSt>("SELECT anQId, acIdent, anNo, acIdentChild, anQty, acUM, acNote, acName, acType FROM tHE_SetProdSt WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync", syncTime).ToList();
            }
        }

        public async Task<List<SetItemVET>> GetAllISetItemVetOffline(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // The await sits inside the using, so the connection stays open until the query
                // has finished.
                var rows = await conn.QueryAsync<SetItemVET>(@"SELECT anQId, anItemQId, abTransferWaitTime, anWaitingMilkDays, anWaitingMeatDays, anWaitingOrgansDays
                                                               FROM tVT_SetItemVET WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync", syncTime);
                return rows.ToList();
            }
        }

        public List<ContractPrice> GetAllContractPrices(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // Every contract row changed in the window is returned, expired ones included;
                // validity by date is checked only in GetItemPriceCalculated.
                return conn.Query<ContractPrice>(@"SELECT acSubject, acIdent, acInvoInOut, adDateStart, adDateEnd, anPrice, anRebate, anRebate2, anRebate3, anSalePrice, acFormula, acWayOfCalcDist
                                                   FROM tHE_ContractPrice WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync", syncTime).ToList();
            }
        }

        /// <summary>
        /// The price of anQty of the item for the vet's device: the contract price of the vet's
        /// department that is valid today, less its three rebates, or else the item's sale price in
        /// the device's invoice warehouse, less its discount. An unknown device or item throws.
        /// </summary>
        public IdentCalculatedPrice GetItemPriceCalculated(IdentCalculatePriceParams ident)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // The vet row comes from fVT_GEtMobileData for the current database user and the
                // device uuid; its acMobileInvWarehouse and acDept drive the next two queries.
                Veterinarian vet = conn.Query<Veterinarian>("select * from fVT_GEtMobileData((select dbo.fPA_UserGetCurrentUserId()),@uuid)", new { uuid = ident.vetUuid }).First();
                // Because the lookup goes through the warehouse function, an item not offered in
                // that warehouse counts as unknown.
                Ident item = conn.Query<Ident>("SELECT * FROM dbo.fVT_GetMobileIdents(@acWarehouse) WHERE acIdent = @acIdent",
                    new { acWarehouse = vet.acMobileInvWarehouse, ident.acIdent }).First();
                // Only contracts valid today for the vet's department as subject are read; a null
                // adDateEnd means open-ended, and when several are valid the one with the latest
                // start wins.
                ContractPrice contract = conn.Query<ContractPrice>(@"SELECT anPrice, anRebate, anRebate2, anRebate3 FROM tHE_ContractPrice
                                                                     WHERE acSubject = @acSubject AND acIdent = @acIdent AND adDateStart <= GETDATE() AND (adDateEnd IS NULL OR adDateEnd >= GETDATE())
                                                                     ORDER BY adDateStart DESC", new { acSubject = vet.acDept, ident.acIdent }).FirstOrDefault();
                // Example: a contract price of 100 with rebates 10, 5 and 0 gives 100 × 0.9 × 0.95
                // × 1 = 85.5. Without a contract, a sale price of 50 with a discount of 20 gives
                // 40.
                decimal price = contract == null
                    ? item.anSalePrice * (1 - item.anDiscount / 100)
                    : contract.anPrice * (1 - contract.anRebate / 100) * (1 - contract.anRebate2 / 100) * (1 - contract.anRebate3 / 100);
                // The total is computed in decimal, with anQty converted first, and turns into
                // double only at the end; 85.5 with anQty 2 returns 171.
                return new IdentCalculatedPrice { acIdent = item.acIdent, anCalculatedPrice = (double)(price * (decimal)ident.anQty) };
            }
        }

        public async Task<List<LinkItemToVet>> GetLinkItemToVetOffline(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                var rows = await conn.QueryAsync<LinkItemToVet>(@"SELECT anQId, acType, acClassif, acClassif2, acNote, anUserIns, anUserChg, adTimeIns, adTimeChg
                                                                  FROM tVT_LinkItemToVet WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync", syncTime);
                return rows.ToList();
            }
        }
    }
}
