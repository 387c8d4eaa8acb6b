/*
 * Runs one co-financing record through the whole REST cycle. POST creates it, then the list,
 * by-subject, by-ident and single-row GETs find it. PUT changes it, DELETE removes it, and a
 * second DELETE finds nothing. Subject 9201 is cleared first, so the by-subject check can expect
 * exactly the new row.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class CoFinancingTests
    {
        [Fact]
        public void CoFinancingIsCreatedFoundChangedAndDeleted()
        {
            Db.Execute(Db.Erp, "delete from tVT_SubjectCoFinancing where anSubjectQId = 9201");
            var body = "{\"anSubjectQId\":9201,\"anIdentQId\":9202,\"anPercent\":12.5,\"anValue\":3.40,\"adValidFrom\":\"2030-01-01T00:00:00\",\"abActive\":true,\"anUserIns\":7,\"anUserChg\":7,\"acName\":\"Vaccine share\"}";
            var created = Site.Json(Site.Send(HttpMethod.Post, "api/subject-co-financing", Db.User, Db.Password, json: body))["results"];
            // The create call answers the stored row, and its new key drives every call that
            // follows.
            int anQId = (int)created["anQId"];
            Assert.True(anQId > 0);

            Assert.Contains(anQId, Ids("api/subject-co-financing"));
            Assert.Equal(new[] { anQId }, Ids("api/subject-co-financing/by-subject/9201"));
            Assert.Contains(anQId, Ids("api/subject-co-financing/by-ident/9202"));
            var row = Site.Json(Site.Get("api/subject-co-financing/" + anQId, Db.User, Db.Password))["results"];
            // Decimal amounts come back unrounded: 12.5 and 3.40.
            Assert.Equal(12.5m, (decimal)row["anPercent"]);
            Assert.Equal(3.40m, (decimal)row["anValue"]);
            Assert.Equal(new DateTime(2030, 1, 1), (DateTime)row["adValidFrom"]);
            Assert.True((bool)row["abActive"]);

            // The text replaces turn anValue 3.40 into 5.00 and abActive true into false. The PUT
            // answers results true.
            var changed = Site.Json(Site.Send(HttpMethod.Put, "api/subject-co-financing/" + anQId, Db.User, Db.Password, json: body.Replace("3.40", "5.00").Replace("true", "false")));
            Assert.True((bool)changed["results"]);
            row = Site.Json(Site.Get("api/subject-co-financing/" + anQId, Db.User, Db.Password))["results"];
            Assert.Equal(5m, (decimal)row["anValue"]);
            Assert.False((bool)row["abActive"]);

            Assert.True((bool)Site.Json(Site.Send(HttpMethod.Delete, "api/subject-co-financing/" + anQId, Db.User, Db.Password))["results"]);
            // Deleting the same key again answers false, because no row is left to remove.
            Assert.False((bool)Site.Json(Site.Send(HttpMethod.Delete, "api/subject-co-financing/" + anQId, Db.User, Db.Password))["results"]);
            Assert.Empty(Ids("api/subject-co-financing/by-subject/9201"));
        }

        private static int[] Ids(string path)
        {
            // Reads the anQId of each row in the route's results array.
            return ((JArray)Site.Json(Site.Get(path, Db.User, Db.Password))["results"]).Select(c => (int)c["anQId"]).ToArray();
        }
    }
}
