/*
 * Serves owner GMID records to offline clients and accepts new ones, both through an
 * OwnerGmidRepository opened with the caller's connection string. GetOffline stamps the request
 * with the database server's current time, reads records relative to the client's sync time, and
 * returns the rows together with that stamp. Post inserts one record and reports the repository's
 * boolean as success. Both actions turn any exception into success false with its message and
 * still answer HTTP 200.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.PeopleAndSubject;
using VetWebApi.Repository;
using Newtonsoft.Json;
using System.Web;

namespace VetWebApi.Controllers
{
    public class OwnersGmidController : BaseController
    {
        /// <summary>
        /// GET: Gets the OwnersGmid for offline by SyncTime.
        /// </summary>
        /// <param name="syncTime">SyncTime for getting only after date!</param>
        /// <returns>The OwnersGmid entities after or on synctime</returns>
        [HttpPost]
        [ResponseType(typeof(List<OwnerGmid>))]
        [IncludeInApiExplorer]
        [Route("api/owner/gmid/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody]SyncTime syncTime)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                var repository = new OwnerGmidRepository(this.GetSqlConnectionStringFromUser());
                // The stamp is read before the query, so any change made while
                // GetAllOwnersGmidOffline runs carries a later time than the stamp handed back. A
                // null body makes this line throw, and the catch turns that into an error result.
                syncTime.timeToSync = repository.getDBTimeString(); //get the time the query execute (time on the sql server)

                var results = repository.GetAllOwnersGmidOffline(syncTime);
                CreateResults(results, results.GetType(), ref returnClass, timeToSync: syncTime.timeToSync);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }
        /// <summary>
        /// POST: Inserts new OwnersGmid
        /// </summary>
        /// <returns>The id of the new OwnersGmid</returns>
        [HttpPost]
        [ResponseType(typeof(Owner))]
        [IncludeInApiExplorer]
        [Route("api/owner/gmid")]
        public async Task<IHttpActionResult> Post(
            [FromBody] OwnerGmid owner
        )
        {
            ReturnClass returnClass = new ReturnClass();

            try
            {
                // Never assigned, so a completed insert always reports an empty error string;
                // failure text only ever comes from an exception's message.
                string errorString = "";
                var owGmidRepository = new OwnerGmidRepository(this.GetSqlConnectionStringFromUser());

                var success = owGmidRepository.InsertOwnerGmid(owner);
                returnClass.success = success;
                returnClass.error = errorString;
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }
    }
}
