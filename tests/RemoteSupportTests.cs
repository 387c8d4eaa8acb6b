/*
 * Tests the remote-support routes end to end. Each test seeds or clears rows in the weblogins or
 * Hermes databases, calls the running site with the vet's Basic credentials through Site, and
 * checks both the JSON envelope (success, results, error) and the rows left behind. SetHostUser
 * decides whether the vet's login has a _Host_Users row, which the session routes need before they
 * create or read an ISL_LOG session. Tests that depend on that row call SetHostUser first, because
 * the row stays in whatever state the last test left it.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace VetWebApi.Tests
{
    /// <summary>Remote support works on the weblogins database through the dbNeuromancer login, not the vet's.</summary>
    public class RemoteSupportTests
    {
        /// <summary>
        /// Host user number that SetHostUser maps to the vet's login. Sessions created for the vet
        /// are expected to carry it as ISL_LOG.USER_ID, and the supporter test seeds its owned row
        /// with it.
        /// </summary>
        private const int HostUserId = 4711;

        [Fact]
        public void SurveyIsStored()
        {
            // Clearing the fixed survey id first lets the test rerun against the same database; a
            // leftover row from an earlier run could make Single() below fail.
            Db.Execute("weblogins", "delete from ISL_SURVEY where INT_ID = 9101");
            var body = Site.Json(Site.Send(HttpMethod.Put, "api/remotesupport/survey", Db.User, Db.Password,
                json: "{\"INT_ID\":9101,\"SATISFACTION\":5,\"PROFESIONALISM\":4,\"SOLVED\":1,\"SUGGESTION\":\"Call back sooner\"}"));
            Assert.True((bool)body["success"]);
            var row = Db.Query<dynamic>("weblogins", "select * from ISL_SURVEY where INT_ID = 9101").Single();
            // Joining the four stored columns into one string checks them all in one assertion.
            Assert.Equal("5 4 1 Call back sooner", $"{row.SATISFACTION} {row.PROFESIONALISM} {row.SOLVED} {row.SUGGESTION}");
        }

        [Fact]
        public void UserIdStartsASessionForTheLoggedInUserAndAnswersItsId()
        {
            SetHostUser(true);
            var body = Site.Json(Site.Get("api/remotesupport/userid?cDescription=Printer%20fails", Db.User, Db.Password));
            Assert.True((bool)body["success"]);
            // The new session id comes back as text under results.anuserid and is parsed to long
            // before it is used to find the ISL_LOG row.
            var id = long.Parse((string)body["results"]["anuserid"]);
            var session = Db.Query<dynamic>("weblogins", "select USER_ID, DESCRIPTION from ISL_LOG where INT_ID = @id", new { id }).Single();
            Assert.Equal(HostUserId, (int)session.USER_ID);
            Assert.Equal("Printer fails", (string)session.DESCRIPTION);
        }

        [Fact]
        public void AUserWithoutAHostUserRowGetsNoSessionButAnError()
        {
            SetHostUser(false);
            var body = Site.Json(Site.Get("api/remotesupport/userid?cDescription=No%20host%20user", Db.User, Db.Password));
            // getIslSession answers null and the controller's GetType() on it throws.
            Assert.False((bool)body["success"]);
            Assert.StartsWith("Object reference not set", (string)body["error"]);
            // There is no id to look up, so the check goes by description: no ISL_LOG row may be
            // written when the host user is missing.
            Assert.Empty(Db.Query<long>("weblogins", "select INT_ID from ISL_LOG where DESCRIPTION = 'No host user'"));
        }

        [Fact]
        public void SupporterIdAnswersTheCodeOfTheSupporterWhoTookTheSession()
        {
            SetHostUser(true);
            Db.Execute("weblogins", "delete from ISL_LOG where INT_ID in (9201, 9202)");
            // Session 9201 belongs to the vet's host user and 9202 to user 1, so the route's owner
            // check can be seen both to pass and to refuse.
            Db.Execute("weblogins", "insert into ISL_LOG (INT_ID, USER_ID, DESCRIPTION, ISL_USR_CODE) values (9201, @HostUserId, 'x', 'sup-7'), (9202, 1, 'y', 'sup-8')", new { HostUserId });
            Assert.Equal("sup-7", (string)Site.Json(Site.Get("api/remotesupport/supporterid?userID=9201", Db.User, Db.Password))["results"]["islUsrCode"]);
            // Another user's session is not the vet's to read.
            Assert.False((bool)Site.Json(Site.Get("api/remotesupport/supporterid?userID=9202", Db.User, Db.Password))["success"]);
            // No session row: the controller's GetType() on the missing row throws.
            Assert.False((bool)Site.Json(Site.Get("api/remotesupport/supporterid?userID=9299", Db.User, Db.Password))["success"]);
        }

        private static void SetHostUser(bool present)
        {
            // Deleting before the optional insert leaves zero or one row for the login, whatever
            // an earlier test left.
            Db.Execute("Hermes", "delete from _Host_Users where acUserId = @User", new { Db.User });
            if (present) { Db.Execute("Hermes", "insert into _Host_Users (acUserId, anUserId) values (@User, @HostUserId)", new { Db.User, HostUserId }); }
        }
    }
}
