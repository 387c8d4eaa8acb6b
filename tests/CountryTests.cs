/*
 * Checks the country endpoints against a country table that is reset before each test to exactly
 * SI/EUR and RS/RSD. One test posts a sync request and checks the rows, their count, the answer's
 * sync time against the database clock, and the single log row the query leaves. The other looks
 * up a currency by country code and a country code by row id.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class CountryTests
    {
        public CountryTests()
        {
            // xUnit builds a new instance for each test, so this reset runs before every test;
            // emptying tVT_Log is what lets the first test read the log with Single().
            Db.Execute(Db.Erp, "delete from tHE_SetCountry; delete from tVT_Log");
            Db.Execute(Db.Erp, "insert into tHE_SetCountry (acCountry, acCurrency) values ('SI', 'EUR'), ('RS', 'RSD')");
        }

        [Fact]
        public void CountriesAnswersAllRowsWithTheDatabaseClockAndLogsTheQuery()
        {
            // Both seeded rows are expected back even though timeFromSync lies after them.
            var body = Site.Json(Site.Send(System.Net.Http.HttpMethod.Post, "api/countries", Db.User, Db.Password, json: "{\"timeFromSync\":\"2030-01-01 00:00:00.000\"}"));
            Assert.Equal(new[] { "RS:RSD", "SI:EUR" }, ((JArray)body["results"]).Select(c => c["acCountry"] + ":" + c["acCurrency"]).OrderBy(c => c));
            Assert.Equal(2, (int)body["totalResults"]);
            var synced = DateTime.ParseExact((string)body["syncDateTime"], "yyyy-MM-dd HH:mm:ss.fff", null);
            // The database's own getdate() minus the answered sync time must be 0 to 30 seconds,
            // so the answer may neither run ahead of the database clock nor lag far behind it.
            Assert.InRange((Db.Query<DateTime>(Db.Erp, "select getdate()").Single() - synced).TotalSeconds, 0, 30);
            var log = Db.Query<dynamic>(Db.Erp, "select acFieldSA, acFieldSD, acFieldSC from tVT_Log").Single();
            Assert.Equal("GetAllCountries", (string)log.acFieldSA);
            Assert.Equal("True", (string)log.acFieldSD);
            Assert.Null(log.acFieldSC);
        }

        [Fact]
        public void CurrencyAndQIdLookUpOneCountry()
        {
            // The lowercase code still finds the SI row.
            Assert.Equal("EUR", (string)Site.Json(Site.Get("api/country/currency?acCountry=si", Db.User, Db.Password))["results"]);
            var anQId = Db.Query<int>(Db.Erp, "select anQId from tHE_SetCountry where acCountry = 'RS'").Single();
            Assert.Equal("RS", (string)Site.Json(Site.Get("api/country/by-qid?anQId=" + anQId, Db.User, Db.Password))["results"]);
        }
    }
}
