/*
 * Runs the prescription and medicine endpoints through a full cycle of create, read, change, sync
 * and delete, plus the error answers for keys that do not exist. xUnit builds a new instance of
 * the class for each test, so every test gets its own id suffix and its rows cannot collide with
 * another test's. DbClock opens sync windows on the database clock, so rows written after it lie
 * inside the window whatever the test machine's time. Each step reads back through the site what
 * the step before it wrote, so the steps must run in the order shown.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class PrescriptionTests
    {
        /// <summary>
        /// Eight hex characters are enough to keep this test's keys and names apart from those of
        /// other tests.
        /// </summary>
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);


        private static string DbClock()
        {
            // One second back so rows the test writes next lie inside the window; the format
            // matches the timeFromSync the sync endpoints read.
            return Db.Query<DateTime>(Db.Erp, "select getdate()").Single().AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        [Fact]
        public void PrescriptionIsWrittenReadByKeyAndAnimalChangedSyncedAndDeleted()
        {
            string key = "RX-" + id, animal = "A-" + id, from = DbClock();
            var prescription = new { acKey = key, acAnimalID = animal, adDate = new DateTime(2024, 5, 6), acPrescription = "Amoxicillin 10 tbl", anPrescriptionNo = 7, anYear = 2024, acPrescriptionNo = "7/2024", acStatement = "s", anUserIns = 3, anUserChg = 3, acMedicineName = "Amoxicillin", acLabel = "twice a day", acIssuingOrder = "Rp", acUserResp = "vet", anWaitingPeriodDays = 5 };
            Assert.True((bool)Site.Vet(HttpMethod.Post, "api/prescription", prescription)["success"]);

            var read = Site.Vet(HttpMethod.Get, "api/prescription/" + key)["results"];
            // The date is compared in sortable form, so only the date and a midnight time must
            // come back.
            Assert.Equal(new object[] { animal, "2024-05-06T00:00:00", "7/2024", 7, "twice a day", 5 },
                new object[] { (string)read["acAnimalID"], ((DateTime)read["adDate"]).ToString("s"), (string)read["acPrescriptionNo"], (int)read["anPrescriptionNo"], (string)read["acLabel"], (int)read["anWaitingPeriodDays"] });

            // A copy of the written prescription with only acLabel changed, so the update finds
            // the row by its unchanged acKey.
            var changed = JObject.FromObject(prescription);
            changed["acLabel"] = "once a day";
            Assert.True((bool)Site.Vet(HttpMethod.Put, "api/prescription", changed)["success"]);
            var byAnimal = (JArray)Site.Vet(HttpMethod.Get, "api/prescription/animal/" + animal)["results"];
            // Single also requires that the update left exactly one prescription for the animal.
            Assert.Equal("once a day", (string)byAnimal.Single()["acLabel"]);

            var synced = Site.Vet(HttpMethod.Post, "api/prescription/offline", new { timeFromSync = from });
            Assert.Contains(key, ((JArray)synced["results"]).Select(p => (string)p["acKey"]));
            // Only the stamp's presence is checked here, not its value.
            Assert.NotNull((string)synced["syncDateTime"]);

            Assert.True((bool)Site.Vet(HttpMethod.Delete, "api/prescription/" + key)["success"]);
            // After the delete the animal has no prescriptions left.
            Assert.Empty((JArray)Site.Vet(HttpMethod.Get, "api/prescription/animal/" + animal)["results"]);
        }

        [Fact]
        public void UnknownPrescriptionKeyAnswersNotFoundAndCannotBeChangedOrDeleted()
        {
            var read = Site.Vet(HttpMethod.Get, "api/prescription/RX-none-" + id);
            Assert.False((bool)read["success"]);
            Assert.Equal("Recept nije pronađen", (string)read["error"]);
            // The update sends only an unknown acKey and must fail with the update error text; the
            // delete must fail with its own text.
            Assert.Equal("Greška prilikom ažuriranja recepta", (string)Site.Vet(HttpMethod.Put, "api/prescription", new { acKey = "RX-none-" + id })["error"]);
            Assert.Equal("Greška prilikom brisanja recepta", (string)Site.Vet(HttpMethod.Delete, "api/prescription/RX-none-" + id)["error"]);
        }

        [Fact]
        public void MedicineIsAddedListedDeactivatedSyncedAndDeleted()
        {
            string name = "Med-" + id, from = DbClock();
            Assert.True((bool)Site.Vet(HttpMethod.Post, "api/prescription/medicines", new { acMedicineName = name, acIssuingOrder = "Rp", acLabel = "l", acPrescription = "p", abIsActive = true, anUserIns = 2, anUserChg = 2 })["success"]);
            Assert.Contains(name, ((JArray)Site.Vet(HttpMethod.Get, "api/prescription/medicines")["results"]).Select(m => (string)m["acMedicineName"]));
            Assert.Contains(name, ((JArray)Site.Vet(HttpMethod.Get, "api/prescription/medicines/active")["results"]).Select(m => (string)m["acMedicineName"]));

            // The update names the medicine in lower case, yet the read by the original name below
            // sees the new label, so the lookup matches the name regardless of case.
            Assert.True((bool)Site.Vet(HttpMethod.Put, "api/prescription/medicines", new { acMedicineName = name.ToLowerInvariant(), acIssuingOrder = "Rp", acLabel = "new label", acPrescription = "p", abIsActive = false, anUserChg = 4 })["success"]);
            // abIsActive false removes the medicine from the active list.
            Assert.DoesNotContain(name, ((JArray)Site.Vet(HttpMethod.Get, "api/prescription/medicines/active")["results"]).Select(m => (string)m["acMedicineName"]));
            var medicine = Site.Vet(HttpMethod.Get, "api/prescription/medicines/" + name)["results"];
            // The label, active flag and changing user all come back as the update sent them.
            Assert.Equal(new object[] { "new label", false, 4 }, new object[] { (string)medicine["acLabel"], (bool)medicine["abIsActive"], (int)medicine["anUserChg"] });

            var synced = (JArray)Site.Vet(HttpMethod.Post, "api/prescription/medicines/offline", new { timeFromSync = from })["results"];
            Assert.Contains(name, synced.Select(m => (string)m["acMedicineName"]));

            Assert.True((bool)Site.Vet(HttpMethod.Delete, "api/prescription/medicines/" + name)["success"]);
            var gone = Site.Vet(HttpMethod.Get, "api/prescription/medicines/" + name);
            Assert.False((bool)gone["success"]);
            // After the delete a read by name fails with the not-found text.
            Assert.Equal("Lijek nije pronađen", (string)gone["error"]);
        }
    }
}
