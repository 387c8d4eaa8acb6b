/*
 * Serves guidelines for offline synchronisation. The single POST action stamps the incoming
 * SyncTime with the database's current time string before querying. It then reads all guidelines
 * through GuidelineRepository using that SyncTime and returns them with the same timestamp through
 * CreateResults, leaving filtering to the client. Errors come back in ReturnClass with success
 * false.
 */
using Dapper;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Repository;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Net.Http.Formatting;

namespace VetWebApi.Document
{
    public class GuidelineController : Controllers.BaseController
    {
        /// <summary>
        /// Gets all guidelines for offline purpose. It is up to the client to filter the result.
        /// </summary>
        /// <returns>Returns a list of guidelines.</returns>
        [HttpPost]
        [ResponseType(typeof(List<Guideline>))]
        [IncludeInApiExplorer]
        [Route("api/guideline/offline")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetOffline([FromBody] SyncTime syncTime)
        {
            var returnClass = new Models.ReturnClass();

            try
            {
                var guidelineRepository = new GuidelineRepository(GetSqlConnectionStringFromUser());
                // This overwrites any timeToSync the client sent, and it happens before the query
                // so that the repository sees the database time.
                syncTime.timeToSync = guidelineRepository.getDBTimeString();
                var results = guidelineRepository.GetAllGuidelinesOffline(syncTime);
                CreateResults(results, results.GetType(), ref returnClass, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }
    }
}
