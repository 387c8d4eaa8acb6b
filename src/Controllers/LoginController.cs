/*
 * Exposes login-related endpoints: the current user name, the principal's databases, a
 * header-based lookup of a user's databases, license listings and a server/database detail
 * summary. Most handlers wrap their payload in a ReturnClass and always answer 200 OK, reporting
 * failures through its error and success fields. The license and detail endpoints connect using
 * the string that BaseController reads from the thread principal. Both run each stored license
 * through LicenseBL with the registered-user value before returning the list.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

using VetWebApi.Repository;
using Newtonsoft.Json;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.UserBased;
using VetWebApi.BL;
using System.Reflection;
using System.Web.Http.Description;
using Common;

namespace VetWebApi.Controllers
{
    [ApiExplorerSettings(IgnoreApi = false)]
    public class LoginController : BaseController
    {

        /// <summary>
        /// Returns the authenticated identity's name as the results payload.
        /// </summary>
        [ResponseType(typeof(ReturnClass))]
        [IncludeInApiExplorer]
        [Route("api/getuser")]
        public async Task<IHttpActionResult> GetUser()
        {
            ReturnClass ss = new ReturnClass();
            ss.results = User.Identity.Name;
            return Ok(ss);
        }

        /// <summary>
        /// Casts the thread principal directly to MyPrincipal and returns its Databases collection.
        /// </summary>
        [ResponseType(typeof(DatabaseUser))]
        [IncludeInApiExplorer]
        [Route("api/database")]
        public async Task<IHttpActionResult> GetDatabases()

        {
            ReturnClass ss = new ReturnClass();
            var principal = (MyPrincipal)System.Threading.Thread.CurrentPrincipal;
            ss.results = principal.Databases;

            return Ok(ss);
        }

        [Stopwatch]
        [ResponseType(typeof(List<DatabaseUser>))]
        [Route("api/newlogin")]
        public async Task<IHttpActionResult> GetNewLogin()
        {
            string error = "";
            // Both the username and password headers must be present, though only username is
            // passed to getDBUsers. Otherwise the response is an empty 200 OK, and any error text
            // is not returned.
            if (Request.Headers.Contains("username") && Request.Headers.Contains("password"))
            {
                string username = Request.Headers.GetValues("username").FirstOrDefault();
                var result = VetWebApi.Repository.User.getDBUsers(username, out error);
                return Ok(result);
            }

            return Ok();

        }
        public LoginController()
        {
        }

        /// <summary>
        /// Lists licenses after LicenseBL processing, unpaged, since CreateResults gets no page
        /// arguments. Any exception becomes ss.error with success=false, still under 200 OK.
        /// </summary>
        [Stopwatch]
        [ResponseType(typeof(IEnumerable<License>))]
        [IncludeInApiExplorer]
        [Route("api/license")]
        public async Task<IHttpActionResult> GetDatabaseLicences()
        {
            ReturnClass ss = new ReturnClass();
            try
            {

                VetWebApi.Repository.LicenseRepository repo = new VetWebApi.Repository.LicenseRepository(GetSqlConnectionStringFromUser());
                List<License> licenses = repo.GetLicenses().ToList();
                var regkej = repo.GetRegUser();
                // Each License is replaced by the license that LicenseBL exposes after combining
                // it with the registered-user value from GetRegUser.
                for (int i = 0; i < licenses.Count; i++)
                {
                    LicenseBL bl = new LicenseBL(licenses.ElementAt(i), regkej);

                    licenses[i] = bl.license;
                }
                // Drops the first entry named DX01 and the first named DX02. When none matches,
                // Remove receives null and the list stays unchanged.
                licenses.Remove(licenses.FirstOrDefault(x => x.licenseName == "DX01"));
                licenses.Remove(licenses.FirstOrDefault(x => x.licenseName == "DX02"));

                CreateResults(licenses, licenses.GetType(), ref ss);
            }
            catch (Exception ex)
            {
                ss.error = ex.Message;
                ss.success = false;
            }
            return Ok(ss);
        }


        /// <summary>
        /// Builds one DatabaseUser combining the server assembly version, database build number,
        /// localization, minimum mobile version and the filtered license list.
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(DatabaseUser))]
        [IncludeInApiExplorer]
        [Route("api/database/detail")]
        public async Task<IHttpActionResult> Get()
        {
            ReturnClass ss = new ReturnClass();
            try
            {

                Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                // Requires an AssemblyMetadata attribute keyed "version". If it is missing, the
                // indexer below throws and the catch reports the error.
                var metadata = asm.GetCustomAttributes(typeof(AssemblyMetadataAttribute), true).OfType<AssemblyMetadataAttribute>().ToDictionary(a => a.Key, a => a.Value);

                var version = metadata["version"];

                BaseRepository repobase = new BaseRepository(GetSqlConnectionStringFromUser());
                // First throws when tpa_sysparamsys has no rows; the catch turns that into an
                // error response.
                int buildNo = repobase.GenericSelect<int>(@"select anBuildNo from tpa_sysparamsys").First();

                DatabaseUser result = new DatabaseUser();
                // The minimum mobile version is derived from the numeric build number read just
                // above.
                result.minMobileVersionCode = VersionHelper.getMinimalMobileVersion(buildNo);
                result.anBuildNo = buildNo.ToString();
                result.acLocalisation = repobase.GenericSelect<string>(@"select acLocalization from tPA_SysParamSys").First();
                // Reassigns anBuildNo from a separate string query, replacing the value set from
                // buildNo two lines earlier.
                result.anBuildNo = repobase.GenericSelect<string>(@"select anBuildNo from tPA_SysParamSys").First();
                result.acServerVersion = version;
                LicenseRepository repo = new LicenseRepository(GetSqlConnectionStringFromUser());
                List<License> licenses = repo.GetLicenses().ToList();
                var regkej = repo.GetRegUser();
                // Same LicenseBL pass and DX01/DX02 removal as the license endpoint, so both
                // endpoints return identical license lists.
                for (int i = 0; i < licenses.Count; i++)
                {
                    LicenseBL bl = new LicenseBL(licenses.ElementAt(i), regkej);

                    licenses[i] = bl.license;
                }
                licenses.Remove(licenses.FirstOrDefault(x => x.licenseName == "DX01"));
                licenses.Remove(licenses.FirstOrDefault(x => x.licenseName == "DX02"));

                result.licenseList = licenses;

                CreateResult(result, result.GetType(), ref ss);
            }
            catch (Exception ex)
            {
                ss.error = ex.Message;
                ss.success = false;
            }
            return Ok(ss);
        }

    }
}
