/*
 * Seeds reference rows straight into the ERP database and checks what the vet routes answer. The
 * areas covered are insemination data synced by change time, certificates of one group and
 * document texts, document type lists by kind, and GDPR access logs written with the vet's ERP
 * user. The tests leave their rows behind, so every row is tagged with the per-test id and the
 * assertions look only at tagged rows.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own 8 hex characters from a
        /// fresh GUID.
        /// </summary>
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);


        [Fact]
        public void InseminationReferenceDataSyncsRowsChangedInTheRange()
        {
            // The bull changed now lies after the start of the range and the old one lies before
            // it, so only the B- bull may come back.
            Db.Execute(Db.Erp, "insert into vVT_BullName (acName, acIdent, adTimeChg) values (@bull, @bull, getdate()), (@old, @old, '2001-01-01')", new { bull = "B-" + id, old = "O-" + id });
            Db.Execute(Db.Erp, "insert into vVT_PigName (acName, acIdent, acBullBreed) values (@pig, @pig, 'Landrace')", new { pig = "P-" + id });
            // Two serial numbers for one semen ident, and both are expected back.
            Db.Execute(Db.Erp, "insert into tVT_BullSemenSerialno (acIdent, acBullSemSerNo) values (@semen, 'S1'), (@semen, 'S2')", new { semen = "S-" + id });
            var range = new { timeFromSync = "2020-01-01 00:00:00.000" };

            var bulls = ((JArray)Site.Vet(HttpMethod.Post, "api/insemination/bulls/offline", range)["results"]).Select(b => (string)b["acName"]).ToList();
            Assert.Contains("B-" + id, bulls);
            Assert.DoesNotContain("O-" + id, bulls);
            var pig = ((JArray)Site.Vet(HttpMethod.Post, "api/insemination/pigs/offline", range)["results"]).Single(p => (string)p["acIdent"] == "P-" + id);
            Assert.Equal("Landrace", (string)pig["acBullBreed"]);
            var semen = ((JArray)Site.Vet(HttpMethod.Post, "api/insemination/bulls/semenserial/offline", range)["results"]).Where(s => (string)s["acIdent"] == "S-" + id);
            // The answer lists them in reverse of their insert order, S2 before S1.
            Assert.Equal(new[] { "S2", "S1" }, semen.Select(s => (string)s["acBullSemSerNo"]));
        }

        [Fact]
        public void CertificatesOfGroup102ComeAsBase64AndDocumentTextsByList()
        {
            // Only group 102 may appear in the certificate list; the 101 row checks that filter.
            Db.Execute(Db.Erp, "insert into tPA_Certificates (anGroupSub, acLabel, acCertificate) values (102, @label, @bytes), (101, @other, @bytes)",
                new { label = "C-" + id, other = "X-" + id, bytes = new byte[] { 1, 2, 250 } });
            var certificates = (JArray)Site.Vet(HttpMethod.Get, "api/document/certificate")["results"];
            // The binary value arrives as its Base64 text.
            Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 250 }), (string)certificates.Single(c => (string)c["acLabel"] == "C-" + id)["acCertificate"]);
            Assert.DoesNotContain("X-" + id, certificates.Select(c => (string)c["acLabel"]));

            // scope_identity() in the same batch gives the new row's anQId, which the single-text
            // route needs.
            var anQId = Db.Query<int>(Db.Erp, "insert into tHE_SetDocText (acName, acStatement, acActive, anUserIns) values (@name, 'Thanks', 'T', 6); select cast(scope_identity() as int)", new { name = "T-" + id }).Single();
            Assert.Contains("T-" + id, ((JArray)Site.Vet(HttpMethod.Get, "api/set-doc-text")["results"]).Select(t => (string)t["acName"]));
            var text = Site.Vet(HttpMethod.Get, "api/set-doc-text/" + anQId)["results"];
            Assert.Equal(new object[] { "T-" + id, "Thanks", 6 }, new object[] { (string)text["acName"], (string)text["acStatement"], (int)text["anUserIns"] });
        }

        [Fact]
        public void DocumentTypeListsLeaveOutTypesLinkedToADevice()
        {
            // All five document types share the 3-character code behind one letter, giving
            // 4-character codes unique to this test.
            string code = id.Substring(0, 3), free = "T" + code, linked = "U" + code;
            Db.Execute(Db.Erp, @"insert into tPA_SetDocType (acDocType, acName, acType, acSetOf, acIsInternalMovmnt, acIsDoc) values
                (@free, 'free', 'V', 'T', 'F', 'T'), (@linked, 'linked', 'V', 'T', 'F', 'T'), (@invoice, 'invoice', 'M', 'F', 'F', 'T'),
                (@issue, 'issue', 'I', 'F', 'T', 'F'), (@cash, 'cash', 'P', 'B', 'F', 'T')", new { free, linked, invoice = "M" + code, issue = "I" + code, cash = "P" + code });
            // Linking this type to a registered device must drop it from the treatment list.
            OwnersTests.RegisterDevice(linked);

            // Fetches the type codes that the list route answers for one kind.
            Func<string, string[]> types = kind => ((JArray)Site.Vet(HttpMethod.Get, "api/document/type/" + kind)["results"]).Select(t => (string)t["acDocType"]).ToArray();
            var treatment = types("treatment");
            Assert.Contains(free, treatment);
            Assert.DoesNotContain(linked, treatment);
            Assert.DoesNotContain("M" + code, treatment);
            Assert.Contains("M" + code, types("invoice"));
            Assert.Contains("I" + code, types("issue"));
            Assert.Contains("P" + code, types("cashreg"));
        }

        [Fact]
        public void GdprAccessLogRowsCarryTheVetsErpUser()
        {
            // Two entries that differ only in acQIds.
            var logs = new[] { "1,2", "3" }.Select(q => new { acParameters = "owner", adTime = new DateTime(2024, 3, 4, 5, 6, 7), acObjectName = "G-" + id, acType = "R", acQIds = q, acHostName = "tablet" });
            Assert.True((bool)Site.Vet(HttpMethod.Put, "api/GDPRS", logs)["success"]);
            // The join to tPA_User shows which user each stored row points at.
            var rows = Db.Query<dynamic>(Db.Erp, "select l.acQIds, l.adTime, u.acUserId from tPA_ReportLog l join tPA_User u on u.anUserId = l.anUserId where l.acObjectName = @name order by l.acQIds", new { name = "G-" + id });
            Assert.Equal(new[] { "1,2", "3" }, rows.Select(r => (string)r.acQIds));
            Assert.All(rows, r => Assert.Equal(Db.User, (string)r.acUserId));
            Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7), (DateTime)rows[0].adTime);
        }
    }
}
