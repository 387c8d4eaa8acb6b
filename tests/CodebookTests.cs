/*
 * Seeds codebook rows straight into the ERP database and reads them back through the offline sync
 * routes, checking that each column reaches the JSON under its own name. Post is the shared entry
 * point: it sends a timeFromSync body, by default a window opening in 2000, and fails the test
 * with the route's error text when success is false. Names turns a result list into sorted
 * "key:name" strings for rows whose key starts with a prefix, so rows from other tests are
 * ignored. The last test checks the sync window itself and the syncDateTime stamp.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    /// <summary>
    /// J08-J10: the offline codebooks (animal bundle, municipalities, post codes, payment methods,
    /// tax types, clinical codebooks). Keys start with 7 or "C7" so other tests' rows stay apart.
    /// </summary>
    public class CodebookTests
    {
        public const string Since2000 = "{\"timeFromSync\":\"2000-01-01 00:00:00.000\"}";

        /// <summary>
        /// Returns the whole body rather than only results, so callers can also read syncDateTime.
        /// </summary>
        public static JToken Post(string path, string json = Since2000)
        {
            var body = Site.Vet(HttpMethod.Post, path, json);
            Assert.True((bool)body["success"], (string)body["error"]);
            return body;
        }

        static string[] Names(JToken list, string key, string prefix)
        {
            // The key is read as text, so a numeric anID matches the prefix by its digits: 711
            // matches "71".
            return list.Where(r => ((string)r[key]).StartsWith(prefix)).Select(r => r[key] + ":" + r["acName"]).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void AnimalCodebooksMunicipalitiesAndPostCodes()
        {
            // The keys chain together: category 702 sits under type 701, and breed 703 under both.
            // Post code C7100 belongs to municipality C71.
            Db.Execute(Db.Erp, @"insert into tVT_AnimalType (anTypeID, acName, abIsActive) values (701, 'Alpaca', 1);
                insert into tVT_AnimalCategory (anTypeID, anCategoryID, acName, abShowWaitingPeriod, anDataFormType, acPracticeType) values (701, 702, 'Cria', 1, 3, 'L');
                insert into tVT_AnimalBreed (anTypeID, anCategoryID, anBreedID, acName) values (701, 702, 703, 'Huacaya');
                insert into tVT_WaiteNote (anID, acName, acNote, abIsActive) values (704, 'Wool', 'No shearing', 1);
                insert into tHE_SetMunicipality (acMunicipCode, acName) values ('C71', 'Lake town');
                insert into tHE_SetMunicipalityCity (acPost, acName, acMunicipCode) values ('C7100', 'Lake town centre', 'C71')");
            // This route bundles several lists in one results object, each under its own member.
            var codebooks = Post("api/codebooks/offline")["results"];
            Assert.Contains(codebooks["animalTypes"], t => (int)t["anTypeID"] == 701 && (string)t["acName"] == "Alpaca" && (int)t["abIsActive"] == 1);
            Assert.Contains(codebooks["animalCategories"], c => (int)c["anCategoryID"] == 702 && (string)c["acPracticeType"] == "L" && (int)c["anDataFormType"] == 3);
            Assert.Contains(codebooks["animalBreeds"], b => (int)b["anBreedID"] == 703 && (int)b["anCategoryID"] == 702 && (string)b["acName"] == "Huacaya");
            Assert.Contains(codebooks["waiteNote"], n => (int)n["anID"] == 704 && (string)n["acNote"] == "No shearing");
            // Municipalities and post codes have routes of their own outside the bundle.
            Assert.Equal(new[] { "C71:Lake town" }, Names(Post("api/codebooks/offline/municipalities")["results"], "acMunicipCode", "C7"));
            var post = Post("api/codebooks/offline/postal")["results"].Single(p => (string)p["acPost"] == "C7100");
            Assert.Equal("C71", (string)post["acMunicipCode"]);
        }

        [Fact]
        public void PaymentMethodsAndTaxTypes()
        {
            Db.Execute(Db.Erp, @"insert into tHE_SetPayMet (acPayMethod, acName, acFiscalGroup) values ('C7A', 'Voucher', 'O');
                insert into tHE_SetTaxType (acVATCode, acName, acActive, anVAT) values ('C7', 'Special rate', 'T', 5.5)");
            var method = Post("api/codebooks/paymentmethod")["results"].Single(m => (string)m["acPayMethod"] == "C7A");
            Assert.Equal("Voucher:O", method["acName"] + ":" + method["acFiscalGroup"]);
            var tax = Post("api/codebooks/taxtype")["results"].Single(t => (string)t["acVATCode"] == "C7");
            // The VAT rate keeps its decimal part, 5.5.
            Assert.Equal(5.5m, (decimal)tax["anVAT"]);
            Assert.Equal("Special rate", (string)tax["acName"]);
        }

        [Fact]
        public void ClinicalCodebooks()
        {
            Db.Execute(Db.Erp, @"insert into tVT_Anamnesis (anId, acName, acNote) values (711, 'C7 cough', 'dry');
                insert into tVT_Diagnosis (anId, acName, acNote) values (712, 'C7 bronchitis', 'acute');
                insert into tVT_ClinicalExaminationNotes (anID, acName, acNote, abIsActive, anUserIns) values (713, 'C7 lungs', 'wheezing', 1, 5);
                insert into tVT_Guidelines (anID, acName, acNote) values (714, 'C7 inhalation', 'twice a day')");
            // Each clinical table got one row whose key starts with 71, so every list here should
            // hold exactly one match.
            Assert.Equal(new[] { "711:C7 cough" }, Names(Post("api/anamnesis/offline")["results"], "anID", "71"));
            Assert.Equal(new[] { "712:C7 bronchitis" }, Names(Post("api/diagnose/offline")["results"], "anID", "71"));
            var note = Post("api/clinicalexaminationnotes/offline")["results"].Single(n => (int)n["anID"] == 713);
            // abIsActive comes back as True, and anUserIns passes through as 5.
            Assert.Equal("C7 lungs:wheezing:True:5", note["acName"] + ":" + note["acNote"] + ":" + note["abIsActive"] + ":" + note["anUserIns"]);
            Assert.Equal(new[] { "714:C7 inhalation" }, Names(Post("api/guideline/offline")["results"], "anID", "71"));
        }

        [Fact]
        public void SyncRoutesAnswerOnlyRowsChangedInsideTheWindowAndTheDatabaseClock()
        {
            // W7B changed before the window and W7C inside it. The item W7-STOCK itself is dated
            // 2001, but its stock row in warehouse W7W changed inside the window.
            Db.Execute(Db.Erp, @"insert into tHE_SetPayMet (acPayMethod, acName, adTimeChg) values ('W7B', 'Before', '2001-01-01'), ('W7C', 'Inside', '2001-06-01');
                insert into tHE_SetItem (acIdent, acName, adTimeChg) values ('W7-OLD', 'Unchanged', '2001-01-01'), ('W7-STOCK', 'Stock moved', '2001-01-01');
                insert into tHE_Stock (acWarehouse, acIdent, anStock, adTimeChg) values ('W7W', 'W7-STOCK', 4, '2001-06-01')");
            // The window opens on 2001-03-01, between the two seeded dates.
            const string window = "{\"timeFromSync\":\"2001-03-01 00:00:00.000\"}";
            var body = Post("api/codebooks/paymentmethod", window);
            Assert.Equal(new[] { "W7C:Inside" }, Names(body["results"], "acPayMethod", "W7"));
            // ParseExact fails the test if syncDateTime comes back in any other format.
            var synced = DateTime.ParseExact((string)body["syncDateTime"], "yyyy-MM-dd HH:mm:ss.fff", null);
            // The stamp must be no later than the database clock and at most 30 seconds behind it.
            Assert.InRange((Db.Query<DateTime>(Db.Erp, "select getdate()").Single() - synced).TotalSeconds, 0, 30);
            // An item counts as changed when its stock row changed.
            Assert.Equal(new[] { "W7-STOCK:Stock moved" }, Names(Post("api/offline/ident/W7W", window)["results"], "acIdent", "W7-"));
        }
    }
}
