/*
 * Seeds one item, I7-MED, with its VAT, stock, serial number, item type, kit component, vet data,
 * contract price and a vet link. It then checks that each sync route answers the row built from
 * these. Row posts through CodebookTests.Post and picks the one result row whose key field equals
 * the value, so a missing or doubled row fails the test. The second test sets the vet's department
 * and mobile warehouse, then prices items through api/ident/formula from the department's contract
 * or else from the item's sale price and discount.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    /// <summary>
    /// J11 (items, stock, serial numbers and price data) and J12 (the price of an item for the vet's
    /// device). Item codes start with "I7" so other tests' rows stay apart.
    /// </summary>
    public class IdentTests
    {
        /// <summary>
        /// A default parameter value must be a compile-time constant, so Since2000 is a constant.
        /// </summary>
        static JToken Row(string path, string key, string value, string json = CodebookTests.Since2000)
        {
            return CodebookTests.Post(path, json)["results"].Single(r => (string)r[key] == value);
        }

        [Fact]
        public void ItemsStockSerialsAndPriceDataSync()
        {
            Db.Execute(Db.Erp, @"insert into tHE_SetTaxType (acVATCode, anVAT) values ('I7', 22);
                insert into tHE_SetItem (acIdent, acName, acSetOfItem, acUm, anSalePrice, anDiscount, acVatCode) values ('I7-MED', 'Wormer', 'I71', 'KOS', 8.5, 0, 'I7');
                insert into tHE_Stock (acWarehouse, acIdent, anStock) values ('I7W1', 'I7-MED', 5);
                insert into tHE_StockSerialNo (acWarehouse, acIdent, acSerialNo, acFree, anStock, anSeqNo, adDateDue) values ('I7W1', 'I7-MED', 'I7-LOT', 'T', 5, 1, '2030-05-31');
                insert into tHE_SetItemType (acSetOfItem, acType, acName) values ('I71', 'B', 'I7 medicines');
                insert into tHE_SetProdSt (acIdent, anNo, acIdentChild, anQty, acUM) values ('I7-KIT', 1, 'I7-MED', 2, 'KOS');
                insert into tVT_SetItemVET (anItemQId, abTransferWaitTime, anWaitingMilkDays, anWaitingMeatDays)
                    select anQId, 1, 4, 21 from tHE_SetItem where acIdent = 'I7-MED';
                insert into tHE_ContractPrice (acSubject, acIdent, adDateStart, anPrice, anRebate) values ('I7-FARM', 'I7-MED', '2020-01-01', 7, 10);
                insert into tVT_LinkItemToVet (acType, acClassif, acNote, anUserIns) values ('V', 'I7-CLS', 'I7 link', 3)");
            var item = Row("api/offline/ident/I7W1", "acIdent", "I7-MED");
            // Warehouse and stock come from tHE_Stock, VAT 22 from the I7 tax type, and the
            // waiting days 4 and 21 from tVT_SetItemVET.
            Assert.Equal("I7W1:5:22:T:4:21", string.Join(":", item["acWarehouse"], (decimal)item["anStock"], (decimal)item["anVat"], item["ifStock"], item["anWaitingMilkDays"], item["anWaitingMeatDays"]));
            // This route is called with null as its json instead of the range.
            Assert.Equal(8.5m, (decimal)Row("api/ident/warehouse/I7W1", "acIdent", "I7-MED", null)["anSalePrice"]);
            // The price list ignores the warehouse of its route: the item comes with its stock in I7W1.
            Assert.Equal("I7W1", (string)Row("api/offline/ident/pricelist/I7W2", "acIdent", "I7-MED")["acWarehouse"]);
            var serial = Row("api/offline/serials/offline/I7W1", "acSerialNo", "I7-LOT");
            Assert.Equal("I7-MED:T:1:2030-05-31", serial["acIdent"] + ":" + serial["acFree"] + ":" + serial["anSeqNo"] + ":" + ((System.DateTime)serial["adDateDue"]).ToString("yyyy-MM-dd"));
            // The lot was seeded only in I7W1, so it must not appear for I7W2.
            Assert.DoesNotContain(CodebookTests.Post("api/offline/serials/offline/I7W2")["results"], r => (string)r["acSerialNo"] == "I7-LOT");
            Assert.Equal("I7 medicines", (string)Row("api/ident/setitemtype", "acSetOfItem", "I71")["acName"]);
            Assert.Equal(2.0, (double)Row("api/offline/prodst", "acIdent", "I7-KIT")["anQty"]);
            // The vet data row is found by the item's anQId, taken from the first answer.
            Assert.Equal(21, (int)Row("api/offline/setItemVet", "anItemQId", (string)item["anQId"])["anWaitingMeatDays"]);
            Assert.Equal(7m, (decimal)Row("api/offline/contractPrices", "acSubject", "I7-FARM")["anPrice"]);
            Assert.Equal(3, (int)Row("api/ident/linktovet/offline", "acClassif", "I7-CLS")["anUserIns"]);
        }

        [Fact]
        public void FormulaPricesTheItemForTheVetsDeviceFromTheValidContractOrThePriceList()
        {
            // The department I7-DEPT is the subject of the I7-DEAL contracts inserted below.
            Db.Execute(Db.Erp, "update tPA_User set acDept = 'I7-DEPT', acMobileInvWarehouse = 'I7W9' where acUserId = @user", new { user = Db.User });
            // I7-LIST has a contract only for another subject, so the price list applies. I7-DEAL
            // has an open contract for the department, plus an expired one at price 1 that must be
            // ignored.
            Db.Execute(Db.Erp, @"insert into tHE_SetItem (acIdent, anSalePrice, anDiscount) values ('I7-LIST', 10, 10), ('I7-DEAL', 10, 0);
                insert into tHE_ContractPrice (acSubject, acIdent, adDateStart, adDateEnd, anPrice, anRebate, anRebate2) values
                    ('I7-DEPT', 'I7-DEAL', '2020-01-01', null, 8, 25, 50), ('I7-DEPT', 'I7-DEAL', '2019-01-01', '2019-12-31', 1, 0, 0),
                    ('I7-OTHER', 'I7-LIST', '2020-01-01', null, 1, 0, 0)");
            var uuid = OwnersTests.RegisterDevice();
            // Posts the ident, the quantity and the registered device's uuid, and answers the
            // whole envelope. Worked prices: 10 less 10 % is 9, times 3 gives 27; 8 × 0.75 × 0.5 =
            // 3, times 2 gives 6.
            Func<string, double, JToken> price = (ident, qty) => Site.Json(Site.Send(HttpMethod.Post, "api/ident/formula", Db.User, Db.Password,
                json: $"{{\"acIdent\":\"{ident}\",\"anQty\":{qty},\"vetUuid\":\"{uuid}\"}}"));
            // No contract of the vet's department: the sale price less the 10 % discount, for 3 pieces.
            Assert.Equal(27.0, (double)price("I7-LIST", 3)["results"]["anCalculatedPrice"], 6);
            // The department's contract valid today: 8 less 25 % and then 50 %, for 2 pieces.
            Assert.Equal(6.0, (double)price("I7-DEAL", 2)["results"]["anCalculatedPrice"], 6);
            // No item I7-NONE exists; the error carries the "no elements" text LINQ gives for
            // First or Single on an empty sequence.
            var unknown = price("I7-NONE", 1);
            Assert.False((bool)unknown["success"]);
            Assert.Contains("no elements", (string)unknown["error"]);
        }
    }
}
