/*
 * Fetches the generated Swagger document from the running site and checks its title. It also
 * checks that chosen routes are listed with their summaries while others are left out, and that
 * query and body parameters are described, down to the schema of the survey body.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class SwaggerTests
    {
        [Fact]
        public void TheDocumentListsTheDescribedActionsWithTheirSummaries()
        {
            // SwaggerConfig: "v" + assembly version + "(" + AssemblyMetadata version + ")".
            var response = Site.Get("swagger/docs/v10.0.25.0(10.0.25)");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var document = Site.Json(response);
            Assert.Equal("Private VetWebApi server", (string)document["info"]["title"]);
            var paths = (JObject)document["paths"];
            Assert.Equal("GET: Test this API is running URL Exmaple: http://localhost:59602/api/test", (string)paths["/api/test"]["get"]["summary"]);
            // The ping and newlogin routes must not appear in the document at all.
            Assert.Null(paths["/api/testping"]);
            Assert.Null(paths["/api/newlogin"]);
            var query = paths["/api/remotesupport/userid"]["get"]["parameters"][0];
            Assert.Equal("cDescription query", query["name"] + " " + query["in"]);
            // The survey body is described by a reference into definitions, which is then followed
            // to check the type of INT_ID.
            var body = (string)paths["/api/remotesupport/survey"]["put"]["parameters"][0]["schema"]["$ref"];
            Assert.Equal("#/definitions/VetWebApi.Models.RemoteHelp.ISLSurvey", body);
            Assert.Equal("integer", (string)document["definitions"]["VetWebApi.Models.RemoteHelp.ISLSurvey"]["properties"]["INT_ID"]["type"]);
        }
    }
}
