/*
 * Exercises the animal routes of the running site end to end: each test seeds rows straight into
 * the ERP database through Db, calls a route through Site.Vet or Site.Get, and checks the JSON
 * that comes back or the rows left in the tables. The sync routes read a timeFromSync body. An
 * empty value and a missing key get the same answer, while a date limits the answer to rows
 * changed after it. Results, Row and AnQId are shared helpers: Results pulls the results array,
 * Row picks one animal from it by acId, and AnQId reads the key the database gave an animal so
 * that a later save can address it.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    /// <summary>
    /// Animals (issue 8): the rows use acIds and names starting with "T8" so the other areas' rows are left alone.
    /// </summary>
    public class AnimalTests
    {
        /// <summary>
        /// FirstSync sends an empty timeFromSync. Since2010 opens a window that leaves out the rows
        /// these tests stamp 2001-01-01 and keeps those stamped with getdate().
        /// </summary>
        const string FirstSync = "{\"timeFromSync\":\"\"}", Since2010 = "{\"timeFromSync\":\"2010-01-01 00:00:00.000\"}";


        static JArray Results(string path, string sync = FirstSync) => (JArray)Site.Vet(HttpMethod.Post, path, sync)["results"];

        /// <summary>
        /// SingleOrDefault gives null when no row has the acId and throws when two do, so a missing
        /// or doubled animal fails at the caller's indexer.
        /// </summary>
        static JToken Row(string path, string acId, string sync = FirstSync) => Results(path, sync).SingleOrDefault(r => (string)r["acId"] == acId);

        /// <summary>
        /// Single throws unless exactly one animal carries the acId, so an update never goes to a
        /// row picked at random.
        /// </summary>
        static int AnQId(string acId) => Db.Query<int>(Db.Erp, "select anQId from tVT_Animals where acId = @acId", new { acId }).Single();

        [Fact]
        public void SpecialitiesAndOrientationsComeBackChangedInTheSyncWindow()
        {
            // Each table gets one row dated 2001, before the Since2010 window, and one dated now,
            // inside it. The new speciality is inactive, so the windowed answer has to report
            // inactive changes too.
            Db.Execute(Db.Erp, @"insert into tVT_AnimalSpeciality (acSpecialityName, abIsActive, adTimeChg) values ('T8 old', 1, '2001-01-01'), ('T8 new', 0, getdate());
                insert into tVT_AnimalTypeOrientation (anDataFormType, acOrientationKey, acOrientation, abIsActive, adTimeChg) values (3, 'T8O', 'T8 old', 1, '2001-01-01'), (3, 'T8N', 'T8 new', 1, getdate())");
            var body = Site.Vet(HttpMethod.Post, "api/animalspeciality/offline", Since2010);
            // The windowed answer must carry the syncDateTime member as well as its results.
            Assert.NotNull(body["syncDateTime"]);
            // Only the changed speciality comes back, with its inactive flag kept, giving "T8
            // new:0".
            Assert.Equal(new[] { "T8 new:0" }, ((JArray)body["results"]).Where(s => ((string)s["acSpecialityName"]).StartsWith("T8")).Select(s => s["acSpecialityName"] + ":" + s["abIsActive"]));
            // A first sync returns both T8 specialities, the inactive one included.
            Assert.Equal(2, Results("api/animalspeciality/offline").Count(s => ((string)s["acSpecialityName"]).StartsWith("T8")));
            // The orientation route follows the same window: only the key changed now, T8N, comes
            // back.
            Assert.Equal(new[] { "T8N" }, Results("api/animaltypeorientation/offline", Since2010).Select(o => (string)o["acOrientationKey"]).Where(k => k.StartsWith("T8")));
        }

        [Fact]
        public void AnimalsSyncReturnsActiveOnesOnAFirstSyncAndEveryChangeAfterwards()
        {
            // Two live animals, one with acStatus 1 and one with 0, plus two deleted animals: one
            // changed now and one in 2001.
            Db.Execute(Db.Erp, @"insert into tVT_Animals (acId, acName, acStatus) values ('T8SYNC1', 'Alive', '1'), ('T8SYNC0', 'Sold', '0');
                insert into tVT_AnimalsDeleted (anQId, acId, acName, adTimeChg) values (880001, 'T8SYNCDEL', 'Deleted', getdate()), (880002, 'T8SYNCOLD', 'Old', '2001-01-01')");
            // A first sync leaves out the animal whose acStatus is '0'.
            Assert.Equal(new[] { "T8SYNC1" }, Results("api/animals/offline").Select(a => (string)a["acId"]).Where(a => a.StartsWith("T8SYNC")));
            // A body with no timeFromSync key gets the same answer as an empty one.
            Assert.Equal(new[] { "T8SYNC1" }, Results("api/animals/offline", "{}").Select(a => (string)a["acId"]).Where(a => a.StartsWith("T8SYNC")));
            // Inside a window both animals come back, the status 0 one included. OrderBy makes the
            // check independent of the route's row order.
            Assert.Equal(new[] { "T8SYNC0", "T8SYNC1" }, Results("api/animals/offline", Since2010).Select(a => (string)a["acId"]).Where(a => a.StartsWith("T8SYNC")).OrderBy(a => a));
            // The deleted route returns whole rows, and only the one changed inside the window.
            Assert.Equal(new[] { "T8SYNCDEL:Deleted" }, Results("api/animals/deleted", Since2010).Where(a => ((string)a["acId"]).StartsWith("T8SYNC")).Select(a => a["acId"] + ":" + a["acName"]));
            // The deleted/offline route answers with bare anQId numbers rather than objects, hence
            // each item is cast straight to int.
            var ids = Results("api/animals/deleted/offline", Since2010).Select(i => (int)i).ToList();
            Assert.Contains(880001, ids);
            Assert.DoesNotContain(880002, ids);
        }

        /// <summary>
        /// Each case gives the route, the JSON member that carries the species row (its spelling
        /// can differ from the route, as "cats" sends "cat"), one column of that row, and the
        /// values written on insert and on update.
        /// </summary>
        [Theory]
        [InlineData("hoofed", "hoofed", "acHoofedColor", "brown", "grey")]
        [InlineData("pig", "pig", "anPigLocation", "barn 1", "barn 2")]
        [InlineData("smallcattle", "smallCattle", "acSmallCattleLocation", "pen 1", "pen 2")]
        [InlineData("cats", "cat", "acCatPassportNum", "P-1", "P-2")]
        [InlineData("cattle", "cattle", "acCattleIsBullMother", "F", "T")]
        [InlineData("dogs", "dog", "acDogColour", "black", "white")]
        public void EachSpeciesIsCreatedThenUpdatedAndReadBackThroughItsOfflineRoute(string route, string part, string field, string first, string second)
        {
            // For the "cats" case this gives the acId "T8CATS".
            var acId = "T8" + route.ToUpper();
            // anQId is -1 on the first save; the second save below sends the key the database
            // assigned. The species row repeats the animal's acId.
            var body = new JObject { ["animal"] = new JObject { ["anQId"] = -1, ["acId"] = acId, ["acName"] = "New", ["acStatus"] = "1" }, [part] = new JObject { ["acId"] = acId, [field] = first } };
            Assert.True((bool)Site.Vet(HttpMethod.Put, "api/animals/" + route, body)["success"]);
            Assert.Equal(first, (string)Row("api/animals/" + route + "/offline", acId)[field]);
            // The species list answers an empty body the same as an empty timeFromSync.
            Assert.Equal(first, (string)Row("api/animals/" + route + "/offline", acId, "{}")[field]);

            // The window starts at the database clock read between the two saves, in the format
            // the routes parse. Any difference between the test machine's clock and the server's
            // cannot move the window.
            var between = new JObject { ["timeFromSync"] = Db.Query<System.DateTime>(Db.Erp, "select getdate()").Single().ToString("yyyy-MM-dd HH:mm:ss.fff") }.ToString();
            // The update has to send the real key read back with AnQId.
            body["animal"]["anQId"] = AnQId(acId);
            body["animal"]["acName"] = "Renamed";
            body[part][field] = second;
            Assert.True((bool)Site.Vet(HttpMethod.Put, "api/animals/" + route, body)["success"]);
            // The updated value is found inside the window that opened after the insert.
            Assert.Equal(second, (string)Row("api/animals/" + route + "/offline", acId, between)[field]);
            // The rename reaches the general animal list as well as the species list.
            Assert.Equal("Renamed", (string)Row("api/animals/offline", acId)["acName"]);
        }

        [Fact]
        public void AnOtherAnimalIsAddedThenUpdatedAndNewIdsFollowTheHighestNumber()
        {
            // Saved through the add route, with no species part; anAnimalSpeciality1 is read back
            // below as sent.
            var animal = new JObject { ["acId"] = "T8OTHER", ["acName"] = "Parrot", ["acStatus"] = "1", ["anAnimalSpeciality1"] = 2 };
            Assert.True((bool)Site.Vet(HttpMethod.Put, "api/animals/add", animal)["success"]);
            // With anQId set, the second call must change the same row. Row's SingleOrDefault
            // would throw if a second T8OTHER had been added.
            animal["anQId"] = AnQId("T8OTHER");
            animal["acName"] = "Polly";
            Assert.True((bool)Site.Vet(HttpMethod.Put, "api/animals/add", animal)["success"]);
            var row = Row("api/animals/offline", "T8OTHER");
            Assert.Equal("Polly:2", row["acName"] + ":" + row["anAnimalSpeciality1"]);

            // Of the three ids under the prefix, T8AUTO-X has no number. Compared as text, "7"
            // sorts above "12", so the expected T8AUTO-13 shows that the suffixes are compared as
            // numbers, 12 + 1, and that the non-numeric one is passed over.
            Db.Execute(Db.Erp, "insert into tVT_Animals (acId) values ('T8AUTO-7'), ('T8AUTO-12'), ('T8AUTO-X')");
            // This route is a GET whose prefix is the last path segment, and the answer's results
            // is one object, not an array.
            Assert.Equal("T8AUTO-13", (string)Site.Json(Site.Get("api/animals/autogeneratedid/T8AUTO-", Db.User, Db.Password))["results"]["acId"]);
        }

        [Theory]
        [InlineData("hoofed", "hoofed", "acHoofedColor", "bay")]
        [InlineData("cats", "cat", "acCatPassportNum", "P-9")]
        public void UpdatingAnAnimalWithoutASpeciesRowCreatesIt(string route, string part, string field, string value)
        {
            // The animal is first saved through the add route with no species row. The species
            // route, given the real anQId, must then insert the missing row.
            var acId = "T8ROW" + route.ToUpper();
            Assert.True((bool)Site.Vet(HttpMethod.Put, "api/animals/add", new { acId, acName = "Pet", acStatus = "1" })["success"]);
            var body = new JObject { ["animal"] = new JObject { ["anQId"] = AnQId(acId), ["acId"] = acId, ["acName"] = "Pet", ["acStatus"] = "1" }, [part] = new JObject { ["acId"] = acId, [field] = value } };
            Assert.True((bool)Site.Vet(HttpMethod.Put, "api/animals/" + route, body)["success"]);
            Assert.Equal(value, (string)Row("api/animals/" + route + "/offline", acId)[field]);
        }

        [Fact]
        public void ASaveThatFailsInsideTheTransactionLeavesNothingBehind()
        {
            // A cat row left without its animal: the new animal's row goes in, then its cat row collides and both roll back.
            Db.Execute(Db.Erp, "insert into tVT_AnimalsCats (acId, acCatPassportNum) values ('T8ORPHAN', 'old')");
            // anQId -5 is sent, as for a new animal, together with a cat row whose acId already
            // has an orphan cat row.
            var body = new { animal = new { anQId = -5, acId = "T8ORPHAN", acName = "Kitty", acStatus = "1" }, cat = new { acId = "T8ORPHAN", acCatPassportNum = "new" } };
            var result = Site.Vet(HttpMethod.Put, "api/animals/cats", body);
            Assert.False((bool)result["success"]);
            // The error text carries the database's duplicate key message through to the caller.
            Assert.Contains("duplicate key", (string)result["error"]);
            // The animal row inserted before the collision is gone too.
            Assert.Empty(Db.Query<int>(Db.Erp, "select anQId from tVT_Animals where acId = 'T8ORPHAN'"));
        }

        [Fact]
        public void RegistryAnimalsAreInsertedForTheOwnerAndUpdatedWhenSentAgain()
        {
            // The first animal carries a birth date, sex and a category object. The second has
            // only sex and an orientation key, so each fills different columns.
            var animals = new JArray(
                new JObject { ["idAnimal"] = "T8VOLOS1", ["DBirth"] = "2021-03-01T00:00:00", ["sex"] = "F", ["animalCategory"] = new JObject { ["anTypeID"] = 1, ["anCategoryID"] = 4, ["anDataFormType"] = 1 } },
                new JObject { ["idAnimal"] = "T8VOLOS2", ["sex"] = "M", ["anOrientationQId"] = 2 });
            // The two path segments land in acSubject and acGmid, as the query below checks.
            var result = Site.Vet(HttpMethod.Post, "api/animals/addvolosanimal/T8OWNER/T8GMID", animals);
            // The route's error text becomes the failure message if success is false.
            Assert.True((bool)result["success"], (string)result["error"]);
            // The first animal is sent again under a second owner with its sex changed. The
            // expected rows show the existing row is updated (T8OWNER2, M) rather than a third row
            // added.
            animals[0]["sex"] = "M";
            Assert.True((bool)Site.Vet(HttpMethod.Post, "api/animals/addvolosanimal/T8OWNER2/T8GMID", new JArray(animals[0]))["success"]);
            var rows = Db.Query<dynamic>(Db.Erp, "select acId, acSubject, acGmid, acSex, acStatus, anCategoryID, anOrientationQId from tVT_Animals where acId like 'T8VOLOS%' order by acId");
            // A null column joins as an empty string, hence the trailing space where T8VOLOS1 has
            // no orientation and the double space where T8VOLOS2 has no category. acStatus is 1
            // for both although neither sent one.
            Assert.Equal(new[] { "T8VOLOS1 T8OWNER2 T8GMID M 1 4 ", "T8VOLOS2 T8OWNER T8GMID M 1  2" },
                rows.Select(r => (string)string.Join(" ", r.acId, r.acSubject, r.acGmid, r.acSex, r.acStatus, r.anCategoryID, r.anOrientationQId)));
        }
    }
}
