/*
 * Drives the treatment routes of the running site as the vet and checks their effect both in the
 * Erp tables and through the read routes. Treatment builds one request object whose nested shape
 * (head, animals, billing lines with serial numbers, states, vaccinations, insurance,
 * inseminations and examinations) fills each table in TreatmentTables. Rows then counts a key's
 * rows per table. The constructor reseeds the T9 items before each test, since xUnit creates a new
 * instance per test. Each test writes under its own keys and subjects, so tests do not read each
 * other's treatments.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    /// <summary>
    /// Treatments (issue 9): written through api/treatment/*, read back through the history,
    /// details and offline routes. Keys start with "T9"; animals and subjects are the tests' own.
    /// </summary>
    public class TreatmentTests
    {
        /// <summary>
        /// Every table a treatment writes, each keyed by acKey. The count assertions list their
        /// expected numbers in this order, head first.
        /// </summary>
        private static readonly string[] TreatmentTables = { "tVT_TreatmentHead", "tVT_TreatmentAnimal", "tVT_TreatmentAnimalBilling", "tVT_TreatmentAnimalBillingPack", "tVT_TreatmentAnimalBillingSerialNo", "tVT_TreatmentAnimalState", "tVT_TreatmentAnimalVaccination", "tVT_TreatmentInsurance", "tVT_TreatmentAnimalParasitExam" };

        /// <summary>
        /// Shorthand that sends as the vet and returns the parsed JSON envelope; Get below does the
        /// same without a body.
        /// </summary>
        private static JToken Post(string path, object body) => Site.Vet(HttpMethod.Post, path, body);

        private static JToken Get(string path) => Site.Vet(HttpMethod.Get, path);

        private static int Rows(string table, string acKey)
        {
            // The table name is concatenated into the SQL, so it must come from TreatmentTables or
            // a literal; only the key is passed as a parameter.
            return Db.Query<int>(Db.Erp, "select count(*) from " + table + " where acKey = @acKey", new { acKey }).Single();
        }

        /// <summary>
        /// A treatment of animals 1..animals of the subject: each animal has a plain billing line
        /// with a serial number and a package line, a state, a vaccination, an insurance, an
        /// insemination, a repeat insemination and a parasitological examination.
        /// </summary>
        internal static object Treatment(string acKey, string subject, string note, int animals)
        {
            // The anonymous objects serialize to the JSON the routes bind. For animals = 2 the
            // list holds anNo 1 and 2 with IDs subject-A1 and subject-A2, serials LOT-1 and LOT-2,
            // insemination certificates 901 and 902, and repeats 951 and 952. The read tests look
            // these values up.
            return new
            {
                treatmentHeadRoom = new { acKey, acDocType = "T9", adDate = DateTime.Today, acSubject = subject, acNote = note, acWarehouse = "W9", anForPay = 30.5m, acSignature = new byte[] { 1, 2, 3 } },
                animals = Enumerable.Range(1, animals).Select(n => new
                {
                    treatmentAnimalRoom = new { anNo = n, acAnimalID = subject + "-A" + n, acName = "Cow " + n },
                    billing = new object[]
                    {
                        new { billing = new { anSubNo = 1, acIdent = "T9-DRUG", acName = "Drug", anQty = 2.0, anPrice = 12.5m, anSalePrice = 10m }, serialNoByAnNo = new[] { new { acIdent = "T9-DRUG", acSerialNo = "LOT-" + n, anQty = 2m } } },
                        new { billing = new { anSubNo = 2, acIdent = "T9-PACK", anQty = 1.0, isPackage = true } },
                    },
                    animalState = new[] { new { acDiagnosis = "Mastitis " + n, anStatusTemperature = 39.5 } },
                    vaccination = new[] { new { acVacID = "T9-VAC", adDate = DateTime.Today, anQty = 1.0 } },
                    insurance = new[] { new { acKey, acInsurance = "T9-INS", acInsuranceNo = "P-" + n, acInsuranceIdent = "T9-POLICY", anParticipationPerc = 20m } },
                    insemination = new[] { new { anInsemCertNum = 900 + n, acInsemBullName = "Bull" } },
                    inseminationRpt = new[] { new { anRptInsemCertNum = 950 + n } },
                    parasitologicalExamination = new[] { new { acNote = "Eggs " + n } },
                })
            };
        }

        /// <summary>
        /// Runs before each test: it removes and reinserts the T9 items, so the insurance read
        /// finds VAT code S for T9-POLICY and the vaccination-type read finds the name Vaccine and
        /// code R for T9-VACCINE.
        /// </summary>
        public TreatmentTests()
        {
            // Items (issue 7's table) the insurance read joins and the item history names.
            Db.Execute(Db.Erp, "delete from tHE_SetItem where acIdent like 'T9-%'");
            Db.Execute(Db.Erp, "insert into tHE_SetItem (acIdent, acName, acVATCode) values ('T9-POLICY', 'Policy', 'S'), ('T9-VACCINE', 'Vaccine', 'R')");
        }

        [Fact]
        public void InsertUpdateAndDeleteATreatmentOfTwoAnimals()
        {
            // Counts all of tPA_Signature, not just this key's rows, so later checks compare
            // against the count taken before the insert.
            Func<int> Signatures = () => Db.Query<int>(Db.Erp, "select count(*) from tPA_Signature").Single();
            int signatures = Signatures();
            var inserted = Post("api/treatment/insert", Treatment("T9-CRUD", "T9-OWNER1", "first", 2));
            Assert.True((bool)inserted["success"], (string)inserted["error"]);
            // Two animals give one head row and two rows in every other table. The plain and
            // package billing lines therefore land in separate tables, one row per animal in each.
            Assert.Equal(new[] { 1, 2, 2, 2, 2, 2, 2, 2, 2 }, TreatmentTables.Select(t => Rows(t, "T9-CRUD")));

            // An update with one animal replaces the whole treatment, so the second animal's rows
            // must go and every count drops to one.
            var updated = Post("api/treatment/update", Treatment("T9-CRUD", "T9-OWNER1", "second", 1));
            Assert.True((bool)updated["success"], (string)updated["error"]);
            Assert.Equal("second", Db.Query<string>(Db.Erp, "select acNote from tVT_TreatmentHead where acKey = 'T9-CRUD'").Single());
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 }, TreatmentTables.Select(t => Rows(t, "T9-CRUD")));
            // Insert and update together leave exactly one more signature than before.
            Assert.Equal(signatures + 1, Signatures());

            var deleted = Post("api/treatment/delete/T9-CRUD", null);
            Assert.True((bool)deleted["success"], (string)deleted["error"]);
            Assert.All(TreatmentTables, t => Assert.Equal(0, Rows(t, "T9-CRUD")));
            // Deleting the treatment removes its signature again.
            Assert.Equal(signatures, Signatures());
            // A second delete of the same key fails instead of succeeding on nothing.
            Assert.False((bool)Post("api/treatment/delete/T9-CRUD", null)["success"]);
        }

        [Fact]
        public void InsertRefusesAKnownKeyAndUpdateAnUnknownOne()
        {
            Assert.True((bool)Post("api/treatment/insert", Treatment("T9-TWICE", "T9-OWNER2", "first", 1))["success"]);
            // A second insert under a known key must fail with the database's duplicate-key
            // message and leave the first treatment's single animal as it was.
            var again = Post("api/treatment/insert", Treatment("T9-TWICE", "T9-OWNER2", "again", 2));
            Assert.False((bool)again["success"]);
            Assert.Contains("duplicate key", (string)again["error"]);
            Assert.Equal(1, Rows("tVT_TreatmentAnimal", "T9-TWICE"));

            // Update does not create a missing treatment; it answers an error that names the key
            // and writes nothing.
            var unknown = Post("api/treatment/update", Treatment("T9-NOWHERE", "T9-OWNER2", "x", 1));
            Assert.False((bool)unknown["success"]);
            Assert.Equal("Treatment T9-NOWHERE does not exist", (string)unknown["error"]);
            Assert.Equal(0, Rows("tVT_TreatmentAnimal", "T9-NOWHERE"));
        }

        [Fact]
        public void ARefusedWriteLeavesNothingBehind()
        {
            var treatment = JObject.FromObject(Treatment("T9-REFUSED", "T9-OWNER3", "x", 2));
            // Only the second animal's plain billing line is broken. The zero counts below show
            // that the valid head and first animal are not kept either.
            treatment["animals"][1]["billing"][0]["billing"]["acIdent"] = null;
            var answer = Post("api/treatment/insert", treatment);
            Assert.False((bool)answer["success"]);
            Assert.Contains("acIdent", (string)answer["error"]);
            Assert.All(TreatmentTables, t => Assert.Equal(0, Rows(t, "T9-REFUSED")));
        }

        [Fact]
        public void HistoryDetailsAndCopyReturnWhatWasWritten()
        {
            // Written through api/treatment/new rather than insert; the reads below expect the
            // same stored shape.
            Assert.True((bool)Post("api/treatment/new", Treatment("T9-HIST", "T9-OWNER4", "history", 2))["success"]);

            var wrapper = Get("api/treatment/history/details/T9-HIST")["results"];
            Assert.Equal("W9", (string)wrapper["treatmentHeadRoom"]["acWarehouse"]);
            // The signature is answered as Base64 text of the bytes that were sent.
            Assert.Equal("AQID", (string)wrapper["treatmentHeadRoom"]["acSignature"]);
            var animal = wrapper["animals"][1];
            Assert.Equal("T9-OWNER4-A2", (string)animal["treatmentAnimalRoom"]["acAnimalID"]);
            // The package line has no price, so its anPrice part is empty; isPackage reads False
            // for the plain line.
            Assert.Equal(new[] { "T9-DRUG:12.5:False", "T9-PACK::True" }, animal["billing"].Select(b => b["billing"]["acIdent"] + ":" + b["billing"]["anPrice"] + ":" + b["billing"]["isPackage"]));
            Assert.Equal("LOT-2", (string)animal["billing"][0]["serialNoByAnNo"][0]["acSerialNo"]);
            // acVatCode comes from the T9-POLICY item the constructor seeds, which the insurance
            // row names as acInsuranceIdent.
            Assert.Equal("S", (string)animal["insurance"][0]["acVatCode"]);
            Assert.Equal("Eggs 2", (string)animal["parasitologicalExamination"][0]["acNote"]);
            // Listing by T9 may also return other tests' treatments, so only containment is
            // checked.
            Assert.Contains(Get("api/treatment/history/list/T9")["results"], t => (string)t["treatmentHeadRoom"]["acKey"] == "T9-HIST");
            Assert.False((bool)Get("api/treatment/history/details/T9-UNKNOWN")["success"]);

            // This route shapes the same data differently: treatmentAnimals with a single
            // animalState object and animalBillings, where the history details use animals and
            // lists.
            var head = Get("api/treatment/T9-HIST")["results"];
            Assert.Equal("Mastitis 1", (string)head["treatmentAnimals"][0]["animalState"]["acDiagnosis"]);
            Assert.Equal(10m, (decimal)head["treatmentAnimals"][0]["animalBillings"][0]["anSalePrice"]);
            var copy = Get("api/treatment/copytreatment/T9-HIST")["results"];
            // The copy holds both animals but a single insurance object, here the first animal's
            // P-1.
            Assert.Equal(2, copy["treatmentAnimal"].Count());
            Assert.Equal("P-1", (string)copy["treatmentInsurance"]["acInsuranceNo"]);

            // One request body serves the four history routes below, with a one-year interval and
            // this test's key and subject.
            var ofAnimal = new { acAnimalID = "T9-OWNER4-A1", timeYearInterval = 1, acKey = "T9-HIST", acSubject = "T9-OWNER4" };
            Assert.Equal("Mastitis 1", (string)Post("api/treatment/history", ofAnimal)["results"].Single()["animalState"]["acDiagnosis"]);
            // Only T9-DRUG is expected: the package line T9-PACK does not appear in the item
            // history.
            Assert.Equal(new[] { "T9-DRUG" }, Post("api/treatment/item/history", ofAnimal)["results"].Select(i => (string)i["acIdent"]));
            // history/animals answers both animals of the subject, not just the one named.
            Assert.Equal(2, Post("api/treatment/history/animals", ofAnimal)["results"].Count());
            Assert.Equal("history", (string)Post("api/treatment/owner/history", ofAnimal)["results"].Single()["acNote"]);
            // Animal A1's certificates are 900 + 1 and 950 + 1, as Treatment builds them.
            Assert.Equal(901, (int)Get("api/treatment/history/insemination/T9-OWNER4-A1")["results"].Single()["anInsemCertNum"]);
            Assert.Equal(951, (int)Get("api/treatment/history/repeatinsemination/T9-OWNER4-A1")["results"].Single()["anRptInsemCertNum"]);
        }

        [Fact]
        public void SerialNumbersAndInvoiceLinksAreStoredAndFollowed()
        {
            Assert.True((bool)Post("api/treatment/insert", Treatment("T9-LINK", "T9-OWNER5", "linked", 1))["success"]);
            Assert.True((bool)Post("api/treatment/insert", Treatment("T9-OPEN", "T9-OWNER5", "open", 1))["success"]);
            // Adds a second serial number to the plain line of T9-LINK, which already has LOT-1
            // from the insert, giving two rows.
            var serials = Post("api/treatment/serialNo", new[] { new { acKey = "T9-LINK", anNo = 1, anSubNo = 1, acIdent = "T9-DRUG", acSerialNo = "LOT-X", anQty = 1m } });
            Assert.True((bool)serials["success"], (string)serials["error"]);
            Assert.Equal(2, Rows("tVT_TreatmentAnimalBillingSerialNo", "T9-LINK"));
            // Before any link, both of the owner's treatments are open for consolidation and are
            // answered as keys in this order.
            Assert.Equal(new[] { "T9-LINK", "T9-OPEN" }, Get("api/treatment/consolidation/T9-OWNER5")["results"].Select(k => (string)k));

            Db.Execute(Db.Erp, "insert into tHE_Move (acKey, acDocType) values ('T9-INVOICE', 'T9'); insert into tHE_MoveItem (acKey, anNo, acIdent) values ('T9-INVOICE', 1, 'T9-DRUG')");
            var refused = Post("api/treatment/linkedMoveTreatment", new[] { new { acKey = "T9-LINK", anNo = 1, anSubNo = 1, acLnkKey = "T9-INVOICE", anLnkNo = 2 } });
            Assert.False((bool)refused["success"]);
            Assert.Equal("Document T9-INVOICE has no line 2 to link to the treatment.", (string)refused["error"]);
            var linked = Post("api/treatment/linkedMoveTreatment", new[] { new { acKey = "T9-LINK", anNo = 1, anSubNo = 1, acLnkKey = "T9-INVOICE", anLnkNo = 1 } });
            Assert.True((bool)linked["success"], (string)linked["error"]);
            // Once linked to an invoice line, T9-LINK drops out of consolidation and can be found
            // from the invoice.
            Assert.Equal(new[] { "T9-OPEN" }, Get("api/treatment/consolidation/T9-OWNER5")["results"].Select(k => (string)k));
            Assert.Equal("linked", (string)Get("api/treatment/frominvoice/T9-INVOICE")["results"]["acNote"]);
            var invoice = Get("api/invoice/details/T9-INVOICE")["results"];
            // The invoice details carry the treatment with both serial numbers of the linked line.
            // They are sorted because the order of the answer is not asserted.
            Assert.Equal(new[] { "LOT-1", "LOT-X" }, invoice["treatmentData"]["animals"][0]["billing"].SelectMany(b => b["serialNoByAnNo"]).Select(n => (string)n["acSerialNo"]).OrderBy(n => n));
        }

        [Fact]
        public void OfflineRoutesReturnTheRowsChangedInTheSyncWindow()
        {
            // The window start comes from the database clock, not the test machine's, so rows
            // written just after it count as changed.
            var from = Db.Query<DateTime>(Db.Erp, "select getdate()").Single().ToString("yyyy-MM-dd HH:mm:ss.fff");
            Assert.True((bool)Post("api/treatment/insert", Treatment("T9-SYNC", "T9-OWNER6", "sync", 1))["success"]);
            // T9-ELSEWHERE's item T9-POLICY has no stock in W9 (only T9-VACCINE is stocked below),
            // so the warehouse's vaccination-type list must leave it out.
            Db.Execute(Db.Erp, "insert into tVT_VaccinationType (acVacID, acName, acVacIdent, anPeriod, acPeriodType) values ('T9-RABIES', 'Rabies', 'T9-VACCINE', 12, 'M'), ('T9-ELSEWHERE', 'Other', 'T9-POLICY', 6, 'M')");
            Db.Execute(Db.Erp, "delete from tHE_Stock where acIdent like 'T9-%'");
            Db.Execute(Db.Erp, "insert into tHE_Stock (acWarehouse, acIdent, anStock) values ('W9', 'T9-VACCINE', 5)");
            // A link row for T9-SYNC gives the animalbillingmoveitem route something in the
            // window; T9-INV2 is not created as a document.
            Db.Execute(Db.Erp, "insert into tVT_LnkTreatmentAnimalBillingMoveItem (acKey, anNo, anSubNo, acLnkKey, anLnkNo) values ('T9-SYNC', 1, 1, 'T9-INV2', 1)");
            var window = new { timeFromSync = from };

            foreach (var path in new[] { "api/offline/treatmenthead", "api/offline/treatment/animal", "api/offline/treatment/animalbilling", "api/offline/treatment/animalbillingmoveitem", "api/offline/treatment/animalbillingserialno", "api/offline/treatment/animalinsemination", "api/offline/treatment/animalrptinsemination", "api/offline/treatment/animalstate", "api/offline/treatment/animalvaccination", "api/offline/treatment/insurance", "api/treatment/animal/insurance/offline/", "api/paraexam/offline" })
            {
                var body = Post(path, window);
                Assert.True((bool)body["success"], path + ": " + body["error"]);
                Assert.Contains(body["results"], r => (string)r["acKey"] == "T9-SYNC");
                // Each route also answers the sync time it used, which must fall within a minute
                // after the window start.
                Assert.InRange((DateTime.Parse((string)body["syncDateTime"]) - DateTime.Parse(from)).TotalSeconds, 0, 60);
            }
            Assert.Contains(Post("api/treatment/history/offline/insemination", window)["results"], r => (string)r["acAnimalID"] == "T9-OWNER6-A1" && (string)r["anInsemCertNum"] == "901");
            // A window that starts in the far future returns no rows.
            Assert.Empty(Post("api/offline/treatmenthead", new { timeFromSync = "2999-01-01 00:00:00.000" })["results"]);

            var vaccines = Post("api/treatment/vaccinationtypeoffline/W9", window)["results"].Where(v => ((string)v["acVacID"]).StartsWith("T9-"));
            // acIdentName and acIdentTax come from the vaccine's item T9-VACCINE, which the
            // constructor seeds.
            Assert.Equal(new[] { "T9-RABIES:Vaccine:R" }, vaccines.Select(v => v["acVacID"] + ":" + v["acIdentName"] + ":" + v["acIdentTax"]));
        }
    }
}
