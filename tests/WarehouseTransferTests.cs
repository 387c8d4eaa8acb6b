/*
 * Posts a stock transfer for a newly registered device and checks what the server writes to the
 * Erp move tables. It also checks that a refused transfer answers its error and logs it. The
 * Transfer request holds two items: one with two serial numbers, only one of which has a due date,
 * and one with no serial numbers.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace VetWebApi.Tests
{
    public class WarehouseTransferTests
    {
        private const string Transfer = "{\"idents\":[{\"transferItem\":{\"acIdent\":\"ZZT-VACCINE\",\"acName\":\"Vaccine\",\"anQty\":2,\"anValue\":10.5,\"acUM\":\"kos\"},"
            + "\"transferItemSerialNo\":[{\"acIdent\":\"ZZT-VACCINE\",\"anQty\":1,\"acSerialNo\":\"LOT-1\",\"adDateDue\":\"2032-01-31T00:00:00\"},{\"acIdent\":\"ZZT-VACCINE\",\"anQty\":1,\"acSerialNo\":\"LOT-2\"}]},"
            + "{\"transferItem\":{\"acIdent\":\"ZZT-GLOVES\",\"acName\":\"Gloves\",\"anQty\":100,\"anValue\":4,\"acUM\":\"kos\"},\"transferItemSerialNo\":[]}]}";

        [Fact]
        public void TransferPostsADocumentWithItsItemsAndSerialNumbers()
        {
            // The transfer route takes the device uuid in its path, so a device is registered
            // first.
            var uuid = Device.Register();
            var body = Site.Json(Site.Send(HttpMethod.Post, "api/warehouse/transfer/" + uuid, Db.User, Db.Password, json: Transfer));
            Assert.True((bool)body["success"], (string)body["error"]);

            // The new document's key is found through its gloves line; Single() fails if an
            // earlier run left another ZZT-GLOVES line.
            var key = Db.Query<string>(Db.Erp, "select acKey from tHE_MoveItem where acIdent = 'ZZT-GLOVES'").Single();
            var move = Db.Query<dynamic>(Db.Erp, "select acDocType, adDate, acIssuer, acReceiver, anClerk, anValue from tHE_Move where acKey = @key", new { key }).Single();
            Assert.Equal(DateTime.Today, (DateTime)move.adDate);
            // The key begins with the two-digit year followed by the document type; comparing six
            // characters means the type is expected to be four characters long.
            Assert.Equal(DateTime.Today.ToString("yy") + (string)move.acDocType, key.Substring(0, 6));
            // The document value is the sum of the item values: 10.5 + 4 = 14.5.
            Assert.Equal(14.5m, (decimal)move.anValue);
            var items = Db.Query<dynamic>(Db.Erp, "select anNo, acIdent, anQty, anPrice from tHE_MoveItem where acKey = @key order by anNo", new { key });
            // Each line's price is its value divided by its quantity: 10.5 / 2 = 5.25 and 4 / 100
            // = 0.04.
            Assert.Equal(new[] { "1:ZZT-VACCINE:2:5.25", "2:ZZT-GLOVES:100:0.04" }, items.Select(i => i.anNo + ":" + i.acIdent + ":" + (double)i.anQty + ":" + i.anPrice));
            var serials = Db.Query<dynamic>(Db.Erp, "select anNo, acSerialNo, adDateDue from tHE_MoveItemSerialNo where acKey = @key order by acSerialNo", new { key });
            Assert.Equal(new[] { "1:LOT-1:2032-01-31", "1:LOT-2:" }, serials.Select(s => s.anNo + ":" + s.acSerialNo + ":" + (s.adDateDue == null ? "" : ((DateTime)s.adDateDue).ToString("yyyy-MM-dd"))));
        }

        [Fact]
        public void TheProceduresErrorIsAnsweredAndLogged()
        {
            // An empty idents list is refused by the transfer itself with a message, not by a
            // binding error.
            var body = Site.Json(Site.Send(HttpMethod.Post, "api/warehouse/transfer/" + Device.Register(), Db.User, Db.Password, json: "{\"idents\":[]}"));
            Assert.False((bool)body["success"]);
            Assert.Equal("There are no items to transfer.", (string)body["error"]);
            // The failure is logged with False in acFieldSD. Last() takes the final row returned
            // for this error, since earlier runs leave matching rows too.
            Assert.Equal("False", Db.Query<string>(Db.Erp, "select acFieldSD from tVT_Log where acFieldSA = 'Transfer_Ident' and acFieldSC = @error", new { error = (string)body["error"] }).Last());
        }
    }
}
