/*
 * Checks the calendar routes for a registered device: events in a date range with their linked
 * animals, per-day occupancy counts, task templates, booking and changing appointments and tasks,
 * and linking a treatment to an entry. Device.Register sets the test user's settings and registers
 * a device, whose uuid goes into every calendar route. Device.UserOf maps that uuid back to the
 * user who owns the entries. Entry seeds calendar rows directly and links each one to a user, and
 * the ranges asked for cover only months in 2031.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class CalendarTests
    {
        [Fact]
        public void EventsOccupancyAndTemplatesShowTheVetsEntries()
        {
            var uuid = Device.Register();
            int vet = Device.UserOf(uuid);
            Db.Execute(Db.Erp, "insert into tPA_CalendarTaskTemplate (acName, anTime, abUrgentTask) values ('zz calendar B', 30, 0), ('zz calendar A', 60, 1)");
            // Five entries: three for the vet in March, one in March for another user id and one
            // for the vet in April. Only the first three fall in the vet's March range.
            long fifth = Entry("2031-03-05", "Fifth", vet);
            Entry("2031-03-05", "Also fifth", vet);
            Entry("2031-03-20", "Twentieth", vet);
            Entry("2031-03-06", "Someone else's", vet + 1000);
            Entry("2031-04-01", "Next month", vet);
            // Links animal 81 to the first entry, so it should come back under that event's
            // linkAnimals.
            Db.Execute(Db.Erp, "insert into tPA_LinkCalendarAnimals values (@fifth, 81, getdate(), 1, getdate(), 1)", new { fifth });

            var range = "{\"dateFrom\":\"2031-03-01\",\"dateTo\":\"2031-03-31\"}";
            var events = (JArray)Site.Json(Site.Send(HttpMethod.Post, "api/calendar/events/" + uuid, Db.User, Db.Password, json: range))["results"];
            // The other user's entry and the April entry are both left out.
            Assert.Equal(new[] { "Also fifth", "Fifth", "Twentieth" }, events.Select(e => (string)e["acTitle"]).OrderBy(t => t));
            Assert.Equal(new[] { 81L }, events.Single(e => (long)e["anQId"] == fifth)["linkAnimals"].Select(l => (long)l["anAnimalQId"]));

            // The occupancy route answers one count per day of the range.
            var days = Site.Json(Site.Send(HttpMethod.Post, "api/calendar/events/occupancy/" + uuid, Db.User, Db.Password, json: range))["results"].Select(d => (int)d).ToList();
            // March 1 to 31 gives 31 values.
            Assert.Equal(31, days.Count);
            // Index 4 is March 5 with two entries and index 19 is March 20 with one. The sum of 3
            // shows that no other day counts anything.
            Assert.Equal(new[] { 2, 1, 3 }, new[] { days[4], days[19], days.Sum() });

            // No OrderBy is applied, so the check also fixes the route's order: A, inserted
            // second, comes first.
            var templates = ((JArray)Site.Json(Site.Get("api/calendar/templates", Db.User, Db.Password))["results"]).Where(t => ((string)t["acName"]).StartsWith("zz calendar"));
            Assert.Equal(new[] { "zz calendar A:60:True", "zz calendar B:30:False" }, templates.Select(t => t["acName"] + ":" + t["anTime"] + ":" + t["abUrgentTask"]));
        }

        [Fact]
        public void BookedAppointmentAndTaskAreReadBackThroughTheEvents()
        {
            var uuid = Device.Register();
            // anQId 0 books a new appointment. The booking type goes in the path spelled
            // "apointment", matching the route's own spelling.
            var appointment = "{\"anQId\":0,\"adDateStart\":\"2031-05-10T09:00:00\",\"adDateEnd\":\"2031-05-10T09:45:00\",\"acSubject\":\"OWNER1\",\"acNote\":\"Lame cow\",\"linkAnimals\":[{\"anAnimalQId\":71},{\"anAnimalQId\":72}]}";
            // Answer reads "True:" for success with an empty error.
            Assert.Equal("True:", Answer(Book("apointment", uuid, appointment)));
            // The "general" type books a task with its own date, times and template 3.
            var task = "{\"anQId\":0,\"adDate\":\"2031-05-11T00:00:00\",\"adDateStart\":\"2031-05-11T08:00:00\",\"adDateEnd\":\"2031-05-11T10:00:00\",\"acTitle\":\"Farm visit\",\"acNote\":\"Herd check\",\"anTaskTemplateQId\":3}";
            Assert.Equal("True:", Answer(Book("general", uuid, task)));

            var events = Events(uuid);
            var booked = events.Single(e => (string)e["acSubject"] == "OWNER1");
            Assert.Equal(new[] { 71L, 72L }, booked["linkAnimals"].Select(l => (long)l["anAnimalQId"]).OrderBy(a => a));
            // The end time comes back to the minute.
            Assert.Equal(new DateTime(2031, 5, 10, 9, 45, 0), (DateTime)booked["adDateEnd"]);
            var visit = events.Single(e => (string)e["acTitle"] == "Farm visit");
            Assert.Equal("Herd check:3:08:00-10:00", visit["acNote"] + ":" + visit["anTaskTemplateQId"] + ":" + ((DateTime)visit["adDateStart"]).ToString("HH:mm") + "-" + ((DateTime)visit["adDateEnd"]).ToString("HH:mm"));

            // The change puts in the real key, moves the owner to OWNER2 and swaps animal 71 for
            // 73. The links then read 72 and 73, so the old link set is replaced, not added to.
            var changed = appointment.Replace("\"anQId\":0", "\"anQId\":" + booked["anQId"]).Replace("OWNER1", "OWNER2").Replace("71", "73");
            Assert.Equal("True:", Answer(Book("apointment", uuid, changed)));
            booked = Events(uuid).Single(e => (long)e["anQId"] == (long)booked["anQId"]);
            Assert.Equal("OWNER2", (string)booked["acSubject"]);
            Assert.Equal(new[] { 72L, 73L }, booked["linkAnimals"].Select(l => (long)l["anAnimalQId"]).OrderBy(a => a));
            // A change of an appointment the ERP no longer has is refused with the procedure's error.
            Assert.Equal("False:Appointment 999999999 does not exist.", Answer(Book("apointment", uuid, appointment.Replace("\"anQId\":0", "\"anQId\":999999999"))));

            // Links treatment 4711 to the task booked above.
            var link = "{\"anCalendarQId\":" + visit["anQId"] + ",\"anTreatmentQId\":4711}";
            Assert.Equal("True:", Answer(Site.Send(HttpMethod.Post, "api/calendar/linktreatment/" + uuid, Db.User, Db.Password, json: link)));
            // The link row records the device's user as the one who inserted it.
            Assert.Equal(Device.UserOf(uuid), Db.Query<int>(Db.Erp, "select anUserIns from tPA_LinkCalendarTreatment where anCalendarQId = @id and anTreatmentQId = 4711", new { id = (long)visit["anQId"] }).Single());
        }

        [Fact]
        public void AnUnknownBookingTypeAnswersFailureWithoutAnError()
        {
            // Any booking type other than the two above, here "meeting", answers success false.
            var body = Site.Json(Book("meeting", Device.Register(), "{\"anQId\":0,\"acTitle\":\"Lunch\"}"));
            Assert.False((bool)body["success"]);
            // The error is an empty string, unlike the refused appointment change, which carries
            // the procedure's text.
            Assert.Equal("", (string)body["error"]);
        }

        private static HttpResponseMessage Book(string acType, string uuid, string json)
        {
            // acType and uuid become the last two path segments.
            return Site.Send(HttpMethod.Post, "api/calendar/apointment/add/" + acType + "/" + uuid, Db.User, Db.Password, json: json);
        }

        private static string Answer(HttpResponseMessage response)
        {
            var body = Site.Json(response);
            // This gives strings such as "True:" or "False:Appointment 999999999 does not exist.".
            return body["success"] + ":" + body["error"];
        }

        private static JArray Events(string uuid)
        {
            // The range covers May 2031, where the booking test places its entries.
            return (JArray)Site.Json(Site.Send(HttpMethod.Post, "api/calendar/events/" + uuid, Db.User, Db.Password, json: "{\"dateFrom\":\"2031-05-01\",\"dateTo\":\"2031-05-31\"}"))["results"];
        }

        private static long Entry(string date, string title, int user)
        {
            // One date fills day, start and end. scope_identity, cast to bigint, returns the key
            // of the row just inserted.
            var id = Db.Query<long>(Db.Erp, "insert into tPA_Calendar (adDate, adDateStart, adDateEnd, acTitle) values (@date, @date, @date, @title); select cast(scope_identity() as bigint)", new { date = DateTime.Parse(date), title }).Single();
            // The link row with type 'A' ties the entry to the user, which decides whose events
            // and occupancy it shows in.
            Db.Execute(Db.Erp, "insert into tPA_LinkCalendarUser (anCalendarQId, acType, anUserID) values (@id, 'A', @user)", new { id, user });
            return id;
        }
    }

    /// <summary>
    /// A device of the vet, registered through the site as the app does it, with the vet's department, cost driver,
    /// warehouses and transfer document type set to rows of these tests.
    /// </summary>
    public static class Device
    {
        public static string Register()
        {
            // The department and cost driver rows are inserted only when missing, so repeated
            // calls from several tests do not add duplicates.
            Db.Execute(Db.Erp, "insert into tHE_SetSubj (acSubject) select 'ZZ-CAL-DEPT' where not exists (select 1 from tHE_SetSubj where acSubject = 'ZZ-CAL-DEPT')");
            Db.Execute(Db.Erp, "insert into tHE_SetCostDrv (acCostDrv, acActive) select 'ZZ-CAL', 'T' where not exists (select 1 from tHE_SetCostDrv where acCostDrv = 'ZZ-CAL')");
            // The user's settings point at these rows before the device is registered.
            Db.Execute(Db.Erp, "update tPA_User set acDept = 'ZZ-CAL-DEPT', acCostDrvVet = 'ZZ-CAL', acVetWarehouseTransfer = 'ZZ-MAIN', acMobileInvWarehouse = 'ZZ-CAR', acVetDocTypeTransfer = '1500' where acUserId = @user", new { user = Db.User });
            return OwnersTests.RegisterDevice();
        }

        public static int UserOf(string uuid)
        {
            // Single throws unless exactly one link row has this device id.
            return Db.Query<int>(Db.Erp, "select anUserIns from tVT_LinkMobileDevices where acDeviceID = @uuid", new { uuid }).Single();
        }
    }
}
