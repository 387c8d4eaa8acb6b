/*
 * Exercises the vet-facing endpoints for devices, vet settings, insemination numbers, owner sync,
 * owner writes and debt through Site.Vet. Most tests seed rows straight into the ERP tables, then
 * read them back over HTTP and compare. Names and keys carry a fresh Guid fragment, so rows from
 * earlier runs or other tests cannot match the filters the asserts use. Sync windows are taken
 * from the database clock rather than the test machine's, so clock skew between them cannot move
 * rows in or out of a window. RegisterDevice is public and returns the new device uuid that the
 * vet and device tests look up.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class OwnersTests
    {
        /// <summary>
        /// The body defaults to an empty JSON object for endpoints that need no fields.
        /// </summary>
        static JToken Post(string path, string json = "{}") => Site.Vet(HttpMethod.Post, path, json);
        static JToken Put(string path, string json) => Site.Vet(HttpMethod.Put, path, json);
        static JToken Get(string path) => Site.Vet(HttpMethod.Get, path);
        /// <summary>
        /// This queries again on every read; it answers the anUserId of the test login's tPA_User
        /// row, and Single throws unless exactly one row matches.
        /// </summary>
        static int VetId => Db.Query<int>(Db.Erp, "select anUserId from tPA_User where acUserId = @user", new { user = Db.User }).Single();

        /// <summary>Registers a device through the site, as the app does, and answers its uuid.</summary>
        public static string RegisterDevice(string docTypeTreatment = "3200")
        {
            // A new uuid per call keeps each registered device apart from every earlier one.
            var uuid = "owners-" + Guid.NewGuid().ToString("N");
            // Doubled braces are literal braces in the interpolated string; only uuid and
            // docTypeTreatment vary between calls.
            var body = Post("api/device/register", $"{{\"acDeviceID\":\"{uuid}\",\"acDeviceName\":\"Tablet\",\"acDocTypeMobileInv\":\"3000\",\"acDocTypeIssue\":\"3100\",\"acDocTypeTreatment\":\"{docTypeTreatment}\",\"acCashDocType\":\"3300\",\"acIdCode\":\"T1\"}}");
            // The site's error text is the assert message, so a failed registration shows why.
            Assert.True((bool)body["success"], (string)body["error"]);
            return uuid;
        }

        [Fact]
        public void ARegisteredDeviceIsActiveForTheVetsErpUserAndAnUnknownOneIsNot()
        {
            var uuid = RegisterDevice();
            Assert.True((bool)Post($"api/device/{uuid}/active")["results"]["deviceActive"]);
            // Both route orders must answer the same active flag.
            Assert.True((bool)Post($"api/device/active/{uuid}")["results"]["deviceActive"]);
            // The device row is stamped with the vet's user id as its inserting user.
            Assert.Equal(VetId, Db.Query<int>(Db.Erp, "select anUserIns from tVT_LinkMobileDevices where acDeviceID = @uuid", new { uuid }).Single());
            var unknown = Post("api/device/no-such-device/active");
            Assert.False((bool)unknown["success"]);
            Assert.False((bool)unknown["results"]["deviceActive"]);
        }

        [Fact]
        public void VetSettingsComeFromTheUserAndHisDeviceWithTheEmailBodyAsHtml()
        {
            // The email body is stored as RTF, with "owner" in bold.
            Db.Execute(Db.Erp, @"update tPA_User set acDept = 'VET-OWN', acEmailBody = '{\rtf1\ansi Dear {\b owner}\par}' where acUserId = @user", new { user = Db.User });
            var uuid = RegisterDevice("OW05");
            var vet = Get($"api/vet/{uuid}")["results"];
            // Department, document types and active flag come back together, so one Equal shows
            // every field that differs.
            Assert.Equal(new object[] { VetId, "VET-OWN", "OW05", "3000", 1 }, new object[] { (int)vet["anUserId"], (string)vet["acDept"], (string)vet["acDocTypeTreatment"], (string)vet["acDocTypeMobileInv"], (int)vet["abIsDeviceActive"] });
            // The RTF comes back as HTML: the pattern needs a leading div and accepts either b or
            // strong around "owner".
            Assert.Matches("^<div.*<(b|strong)>owner</", (string)vet["acEmailBody"]);
            // Without a device uuid the vet's own user settings still come back.
            Assert.Equal("VET-OWN", (string)Get("api/vet")["results"]["acDept"]);
            Assert.Contains(Get("api/getAll/vet")["results"], v => (string)v["acDocTypeTreatment"] == "OW05" && (int)v["anUserId"] == VetId);
            var unknown = Get("api/vet/no-such-device");
            Assert.False((bool)unknown["success"]);
            Assert.False(string.IsNullOrEmpty((string)unknown["error"]));
        }

        [Fact]
        public void InseminationNumbersComeFromTheVetsRangesAndHisTreatments()
        {
            // The four range bounds are distinct, so a swapped field would fail the Equal below.
            Db.Execute(Db.Erp, "update tPA_User set anVetInsemGONumFrom = 100, anVetInsemGONumTo = 199, anVetRptInsemGONumFrom = 500, anVetRptInsemGONumTo = 599 where anUserId = @vet", new { vet = VetId });
            var go = Get($"api/vet/insemination/gonumbers/{VetId}")["results"];
            Assert.Equal(new[] { 100, 199, 500, 599 }, new[] { "anVetInsemGONumFrom", "anVetInsemGONumTo", "anVetRptInsemGONumFrom", "anVetRptInsemGONumTo" }.Select(n => (int)go[n]));

            var animal = "OWN-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Substring(4, 9) takes the first nine hex characters after the "OWN-" prefix, giving
            // keys such as "OWNI" plus nine characters.
            string first = "OWNI" + animal.Substring(4, 9), repeat = "OWNR" + animal.Substring(4, 9);
            // The first insemination is dated 2024-03-01 and the repeat 2024-03-20, both for the
            // same animal.
            Db.Execute(Db.Erp, "insert into tVT_TreatmentHead (acKey, adDate, anUserResp) values (@first, @d1, @vet), (@repeat, @d2, @vet)", new { first, repeat, d1 = new DateTime(2024, 3, 1), d2 = new DateTime(2024, 3, 20), vet = VetId });
            Db.Execute(Db.Erp, "insert into tVT_TreatmentAnimal (acKey, anNo, acAnimalID) values (@first, 1, @animal), (@repeat, 1, @animal)", new { first, repeat, animal });
            Db.Execute(Db.Erp, "insert into tVT_TreatmentAnimalInsemination (acKey, anNo, anInsemCertNum) values (@first, 1, 117)", new { first });
            Db.Execute(Db.Erp, "insert into tVT_TreatmentAnimalRptInsemination (acKey, anNo, anRptInsemCertNum, anRptInsemInsemNo) values (@repeat, 1, 533, 2)", new { repeat });
            // On 2024-04-01 both treatments lie before the date and the repeat carried
            // insemination number 2, so the next is 3; on 2024-03-10 only the first insemination
            // precedes it, so the next is 2.
            Assert.Equal(3, (int)Get($"api/vet/insemination/nextrptnumber?date=2024-04-01&animalId={animal}")["results"][0]);
            Assert.Equal(2, (int)Get($"api/vet/insemination/nextrptnumber?date=2024-03-10&animalId={animal}")["results"][0]);

            // Each entry is anType joined to the certificate number, so "I117" is the first
            // insemination's number and "R533" the repeat's.
            var used = Get($"api/insemination/usednumbers/{VetId}")["results"].Select(u => (string)u["anType"] + u["anInsemCertNum"]).ToList();
            Assert.Contains("I117", used);
            Assert.Contains("R533", used);
        }

        [Fact]
        public void OfflineSyncAnswersTheRowsChangedInTheWindowWithTheDatabaseClock()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The window starts at 2001-01-01: "Inside" is changed after it with acBuyer 'T',
            // "Before" is changed before it, and "Department" has acBuyer 'F'. Only "Inside" may
            // come back.
            Db.Execute(Db.Erp, "insert into tHE_SetSubj (acSubject, acName, acBuyer, adTimeChg) values (@inside, 'Inside', 'T', '2001-06-01 10:00:00.000'), (@before, 'Before', 'T', '2000-06-01 10:00:00.000'), (@dept, 'Department', 'F', '2001-06-01 10:00:00.000')",
                new { inside = "OWN-IN-" + tag, before = "OWN-OUT-" + tag, dept = "OWN-DEPT-" + tag });
            Db.Execute(Db.Erp, "insert into tVT_AnimalOwnerGmid (acSubject, acGmid, adTimeChg) values (@s, @gmid, '2001-06-01 10:00:00.000')", new { s = "OWN-IN-" + tag, gmid = "G" + tag });
            Db.Execute(Db.Erp, "insert into tHE_SetCostDrv (acCostDrv, acName, acActive) values (@on, 'Active', 'T'), (@off, 'Closed', 'F')", new { on = "ON" + tag, off = "OFF" + tag });
            Db.Execute(Db.Erp, "insert into tVT_Places (acRegionCode, acMunicipCode, acPlaceCode, acName) values ('01', '061', @p, 'Village')", new { p = "P" + tag });
            var window = "{\"timeFromSync\":\"2001-01-01 00:00:00.000\"}";

            var owners = Post("api/owner/offline", window);
            // The reply stamps the sync with this exact format; parsing throws if it differs.
            var synced = DateTime.ParseExact((string)owners["syncDateTime"], "yyyy-MM-dd HH:mm:ss.fff", null);
            // The stamp must not be later than the database clock read afterwards, and at most 30
            // seconds earlier.
            Assert.InRange((Db.Query<DateTime>(Db.Erp, "select getdate()").Single() - synced).TotalSeconds, 0, 30);
            // Only rows carrying this run's tag are compared, so owners from other tests do not
            // matter.
            Assert.Equal(new[] { "Inside" }, owners["results"].Where(o => ((string)o["acSubject"]).EndsWith(tag)).Select(o => (string)o["acName"]));
            Assert.Contains(Post("api/owner/gmid/offline", window)["results"], g => (string)g["acGmid"] == "G" + tag);
            // The cost driver sync takes no window; only the acActive flag decides, so 'T' appears
            // and 'F' does not.
            var drivers = Post("api/costdrv/offline")["results"].Select(c => (string)c["acCostDrv"]).ToList();
            Assert.Contains("ON" + tag, drivers);
            Assert.DoesNotContain("OFF" + tag, drivers);
            Assert.Contains(Get("api/owner/places")["results"], p => (string)p["acPlaceCode"] == "P" + tag && (string)p["acMunicipCode"] == "061");
        }

        [Fact]
        public void AnOwnerIsCreatedThenUpdatedByItsIdAndADuplicateSubjectIsRefused()
        {
            var subject = "OWN-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The window opens one second before the database clock, so the owner written next
            // falls inside it.
            var from = Db.Query<DateTime>(Db.Erp, "select getdate()").Single().AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss.fff");
            // acSubject is trimmed before the comparison, so padding in the returned value does
            // not hide the row.
            JToken Read() => Post("api/owner/offline", $"{{\"timeFromSync\":\"{from}\"}}")["results"].Single(o => ((string)o["acSubject"]).Trim() == subject);

            var created = Put("api/owner/", $"{{\"acSubject\":\"{subject}\",\"acName\":\"Ana\",\"acSurname\":\"Novak\",\"acCountry\":\"SI\",\"acPost\":\"1000\",\"abMailOptIn\":1}}");
            Assert.True((bool)created["success"], (string)created["error"]);
            var owner = Read();
            Assert.Equal(new object[] { "Ana", "Novak", "1000", 1 }, new object[] { (string)owner["acName"], (string)owner["acSurname"], (string)owner["acPost"], (int)owner["abMailOptIn"] });

            // Passing the anQId read back makes this an update of the same row instead of a new
            // owner.
            Assert.True((bool)Put("api/owner/", $"{{\"anQId\":{owner["anQId"]},\"acSubject\":\"{subject}\",\"acName\":\"Ana Marija\",\"acSurname\":\"Novak\"}}")["success"]);
            Assert.Equal("Ana Marija", (string)Read()["acName"]);
            // Some InsertOwner log row whose acFieldSB ends in "ms" must hold "True" in acFieldSD.
            Assert.Contains("True", Db.Query<string>(Db.Erp, "select acFieldSD from tVT_Log where acFieldSA = 'InsertOwner' and acFieldSB like '%ms'"));

            // Without anQId this is a second create with an existing acSubject; it fails and the
            // error names the subject.
            var duplicate = Put("api/owner/", $"{{\"acSubject\":\"{subject}\",\"acName\":\"Other\"}}");
            Assert.False((bool)duplicate["success"]);
            Assert.Contains(subject, (string)duplicate["error"]);

            Assert.True((bool)Post("api/owner/gmid", $"{{\"acSubject\":\"{subject}\",\"acGmid\":\"SI-{subject}\",\"acActive\":\"T\"}}")["success"]);
            // No acPost was sent, and the stored column holds an empty string rather than null.
            Assert.Equal("", Db.Query<string>(Db.Erp, "select acPost from tVT_AnimalOwnerGmid where acGmid = @g", new { g = "SI-" + subject }).Single());
        }

        [Fact]
        public void DebtIsTheOwnersInvoicesLessWhatWasPaidOnThem()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 9);
            string subject = "OWN-DEBT-" + tag, paidAtOnce = "OWA" + tag, paidLater = "OWB" + tag;
            Db.Execute(Db.Erp, "insert into tHE_Move (acKey, acReceiver, anForPay) values (@paidAtOnce, @subject, 100), (@paidLater, @subject, 80.5)", new { paidAtOnce, paidLater, subject });
            Db.Execute(Db.Erp, "insert into tHE_MoveCash (acKey, anNo, acPayMethod, anAmount) values (@paidAtOnce, 1, 'G', 100)", new { paidAtOnce });
            // The receipt of the payment at issue records that same payment; a later one pays what was not paid at issue.
            Db.Execute(Db.Erp, "insert into tHE_CashRegItem (acKey, acLnkKey, anNo, acPayMethod, anAmount) values ('CA' + @tag, @paidAtOnce, 1, 'G', 100), ('CB' + @tag, @paidLater, 1, 'G', 30)", new { tag, paidAtOnce, paidLater });
            // Invoices total 100 + 80.5 = 180.5. The 100 paid at issue is subtracted once even
            // though its receipt repeats it, and the later receipt of 30 is subtracted as well:
            // 180.5 − 100 − 30 = 50.5, compared to three decimals.
            Assert.Equal(50.5, (double)Get($"api/owner/debtcheck/{subject}")["results"]["anDebtAmount"], 3);
            // A subject with no seeded invoices owes 0.
            Assert.Equal(0, (double)Get("api/owner/debtcheck/OWN-NO-INVOICES")["results"]["anDebtAmount"]);
        }
    }
}
