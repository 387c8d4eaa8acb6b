/*
 * Calls the login-related endpoints over HTTP with the test login and checks what they answer,
 * from the login name and identity claims to the databases it may open, a 401 on a bad password
 * and the clock. The database-choice test seeds a different build number into each ERP database
 * and reads it back through api/database/detail, so the build that comes back shows which database
 * a given id selected. SeedBuild must run before Build for this, because Build only reads what
 * SeedBuild wrote. The hosted-database test writes the Hermes host tables directly before calling
 * api/newlogin.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class LoginTests
    {
        [Theory]
        [InlineData("api/getuser")]
        [InlineData("api/deviceInfo")]
        public void TheLoginNameComesBack(string path)
        {
            var body = Site.Json(Site.Get(path, Db.User, Db.Password));
            Assert.Equal(Db.User, (string)body["results"]);
        }

        [Fact]
        public void UserListsTheIdentityClaims()
        {
            var claims = (JArray)Site.Json(Site.Get("api/user", Db.User, Db.Password));
            // The claim list is matched on a Type ending in "/name" whose Value is the login.
            Assert.Contains(claims, c => (string)c["Value"] == Db.User && ((string)c["Type"]).EndsWith("/name"));
        }

        [Fact]
        public void DatabaseListsTheErpDatabasesTheLoginMayOpen()
        {
            var databases = (JArray)Site.Json(Site.Get("api/database", Db.User, Db.Password))["results"];
            // Names are sorted before comparing, so the site may list the two databases in any
            // order, but no third one may appear.
            Assert.Equal(new[] { Db.Erp, Db.Erp2 }, databases.Select(d => (string)d["name"]).OrderBy(n => n));
            var erp = databases.Single(d => (string)d["name"] == Db.Erp);
            Assert.Equal(Db.DbId(Db.Erp), (string)erp["dbid"]);
            // src/Web.config: MinimalMobileVersions "0=1".
            Assert.Equal(1, (int)erp["minMobileVersionCode"]);
        }

        [Fact]
        public void AWrongPasswordAnswers401()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Site.Get("api/getuser", Db.User, "wrong").StatusCode);
        }

        [Fact]
        public void TheDatabaseIdHeaderPicksTheDatabase()
        {
            // The two databases get different builds, so the answered build tells them apart.
            SeedBuild(Db.Erp, 1001);
            SeedBuild(Db.Erp2, 2002);
            // Asking for the second database before the first shows that each request's own id
            // decides, not the first choice made.
            Assert.Equal("2002", Build(Db.DbId(Db.Erp2)));
            Assert.Equal("1001", Build(Db.DbId(Db.Erp)));
            // An id that names no database leaves LoginBL on the first database it found.
            var first = (string)((JArray)Site.Json(Site.Get("api/database", Db.User, Db.Password))["results"])[0]["name"];
            Assert.Equal(first == Db.Erp ? "1001" : "2002", Build("999"));
        }

        [Fact]
        public void NewLoginListsTheHostedDatabasesOfTheUserInTheHeaders()
        {
            // Both host tables are emptied first so only the rows below can match the seeded user.
            Db.Execute("Hermes", "delete from _Host_Db_Users; delete from _Host_Databases");
            Db.Execute("Hermes", "insert into _Host_Databases (ID, acDatabase, anHostServerID) values (1, 'Erp A', 3), (2, 'Erp B', 3)");
            // Database 1 has acFV 'T' and every other flag 'F'; database 2 has all five flags 'F'.
            // The asserts below expect only database 1 back.
            Db.Execute("Hermes", "insert into _Host_Db_Users (acUserId, DatabaseId, acFF, acFV, acFH, acFM, acFO) values ('dr.novak', 1, 'F', 'T', 'F', 'F', 'F'), ('dr.novak', 2, 'F', 'F', 'F', 'F', 'F')");
            // The user to look up travels in extra username and password headers, beside the test
            // login's own credentials.
            var response = Site.Send(HttpMethod.Get, "api/newlogin", Db.User, Db.Password, extra: r => { r.Headers.Add("username", "dr.novak"); r.Headers.Add("password", "x"); });
            var rows = (JArray)Site.Json(response);
            Assert.Equal("Erp A", (string)rows.Single()["name"]);
            Assert.Equal("1", (string)rows.Single()["dbid"]);
            Assert.Equal(3, (int)rows.Single()["anHostServerID"]);
        }

        [Fact]
        public void TestTimeAnswersTheDatabaseClockBesideTheWebServers()
        {
            var results = Site.Json(Site.Get("api/test/time", Db.User, Db.Password))["results"];
            var sqlTime = (System.DateTime)results["SqlTime"];
            var dbNow = Db.Query<System.DateTime>(Db.Erp, "select getdate()").Single();
            // SqlTime must not be later than a getdate read afterwards, and at most 30 seconds
            // earlier.
            Assert.InRange((dbNow - sqlTime).TotalSeconds, 0, 30);
            // Duration makes this check two-sided, since the web server's clock may be ahead of or
            // behind the database's.
            Assert.InRange(((System.DateTime)results["BrowserTime"] - sqlTime).Duration().TotalSeconds, 0, 30);
        }

        private static void SeedBuild(string database, int build)
        {
            // Both parameter tables are cleared; tPA_SysParamInst stays empty, so only
            // tPA_SysParamSys feeds the detail answer.
            Db.Execute(database, "delete from tPA_SysParamSys; delete from tPA_SysParamInst");
            Db.Execute(database, "insert into tPA_SysParamSys (acSerialNo, acRegUser, anBuildNo, acLocalization) values ('123456', 'Practice', @build, 'SI')", new { build });
        }

        private static string Build(string databaseId)
        {
            return (string)Site.Json(Site.Get("api/database/detail", Db.User, Db.Password, databaseId))["results"]["anBuildNo"];
        }
    }
}
