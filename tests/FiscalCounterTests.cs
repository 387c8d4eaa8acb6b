/*
 * Walks one fiscal counter through creation, four lookups (the list, by inserting user, by year
 * and by id) and a type change. It then checks that changing the type of a missing counter fails
 * with a fixed message. Rows for year 2091 are deleted first, so the by-year lookup can only find
 * this counter.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class FiscalCounterTests
    {
        [Fact]
        public void CounterIsCreatedFoundByKeyUserAndYearAndChangesType()
        {
            Db.Execute(Db.Erp, "delete from tPA_SetFiscalCounter where anYear = 2091");
            var created = Site.Json(Site.Send(HttpMethod.Post, "api/fiscal-counter", Db.User, Db.Password, json: "{\"anYear\":2091,\"anType\":1,\"anStartFrom\":5,\"anUserIns\":9101}"));
            int anQId = (int)created["results"]["anQId"];

            Assert.Contains(anQId, ((JArray)Site.Json(Site.Get("api/fiscal-counter", Db.User, Db.Password))["results"]).Select(c => (int)c["anQId"]));
            // 9101 is the anUserIns sent at creation.
            Assert.Equal(anQId, (int)Site.Json(Site.Get("api/fiscalcounter/9101", Db.User, Db.Password))["results"]["anQId"]);
            Assert.Equal(anQId, (int)Site.Json(Site.Get("api/fiscal-counter/by-year/2091", Db.User, Db.Password))["results"]["anQId"]);

            var changed = Site.Json(Site.Send(HttpMethod.Put, "api/fiscal-counter/" + anQId + "/type", Db.User, Db.Password, json: "{\"anType\":2,\"anUserChg\":9102}"));
            Assert.True((bool)changed["success"]);
            var counter = Site.Json(Site.Get("api/fiscal-counter/" + anQId, Db.User, Db.Password))["results"];
            // Only the type changed: year, start and inserting user are as created, with the
            // changing user added.
            Assert.Equal(new[] { 2091, 2, 5, 9101, 9102 }, new[] { "anYear", "anType", "anStartFrom", "anUserIns", "anUserChg" }.Select(c => (int)counter[c]));
            // The change time must be 0 to 60 seconds after the insert time.
            Assert.InRange(((DateTime)counter["adTimeChg"] - (DateTime)counter["adTimeIns"]).TotalSeconds, 0, 60);
        }

        [Fact]
        public void ChangingTheTypeOfAnUnknownCounterFails()
        {
            // 987654 is an id that no counter here has.
            var body = Site.Json(Site.Send(HttpMethod.Put, "api/fiscal-counter/987654/type", Db.User, Db.Password, json: "{\"anType\":2,\"anUserChg\":1}"));
            Assert.False((bool)body["success"]);
            Assert.Equal("Zapis nije pronađen ili nije ažuriran.", (string)body["error"]);
        }
    }
}
