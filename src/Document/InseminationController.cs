/*
 * Provides insemination lookup data: the bull list, the pig list and bull semen serial numbers for
 * offline sync, plus the numbers already used for a given anClerk. The three offline actions share
 * one order of steps. Each stamps SyncTime.timeToSync with the database time from
 * InseminationRepository, queries with that SyncTime, and returns the results together with the
 * timestamp through CreateResults. GetUsedNumbers is a GET that takes anClerk from the route,
 * passes no sync time, and returns from inside its try and catch blocks. All failures go back with
 * HTTP 200, success false and the exception message.
 */
using VetWebApi.Attributes;
using VetWebApi.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Models.Treatment;
using VetWebApi.Repository.Document;
using VetWebApi.Repository.Animal;
using VetWebApi.Models.Animals;

namespace VetWebApi.Document
{
    public class InseminationController : Controllers.BaseController
    {
        /// <summary>
        /// Get Bulls for offline sync
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(List<BullName>))]
        [IncludeInApiExplorer]
        [Route("api/insemination/bulls/offline")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetOffline([FromBody] SyncTime syncTime)
        {
            var returnClass = new Models.ReturnClass();

            try
            {
                var inseminationRepository = new InseminationRepository(GetSqlConnectionStringFromUser());
                // The database time replaces whatever timeToSync the client posted, and it is read
                // before the query that receives this SyncTime.
                syncTime.timeToSync = inseminationRepository.getDBTimeString();
                var results = inseminationRepository.GetAllInsemBulls(syncTime);
                // The timestamp captured before the query is handed to CreateResults along with
                // the results, so the response carries the time the client should sync from next.
                CreateResults(results, results.GetType(), ref returnClass, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        /// <summary>
        /// Get pigs for offline sync
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(List<BullName>))]
        [IncludeInApiExplorer]
        [Route("api/insemination/pigs/offline")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetOfflinePigsNames([FromBody] SyncTime syncTime)
        {
            var returnClass = new Models.ReturnClass();

            try
            {
                var inseminationRepository = new InseminationRepository(GetSqlConnectionStringFromUser());
                // Same order as the bull action: stamp the database time first, then query the pig
                // names with the updated SyncTime.
                syncTime.timeToSync = inseminationRepository.getDBTimeString();
                var results = inseminationRepository.GetAllInsemPigs(syncTime);
                CreateResults(results, results.GetType(), ref returnClass, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        /// <summary>
        /// Get used sernal numbers
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(List<InseminationUsedNumbers>))]
        [IncludeInApiExplorer]
        [Route("api/insemination/usednumbers/{anClerk}")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetUsedNumbers(int anClerk)
        {
            var returnClass = new ReturnClass();

            try
            {
                var inseminationRepository = new InseminationRepository(GetSqlConnectionStringFromUser());
                // anClerk is bound from the route as an int and passed to the repository
                // unchanged; this action has no SyncTime.
                var usedValues = inseminationRepository.GetUsedNumbers(anClerk);
                // Unlike in the offline actions, the last CreateResults argument is null because
                // no sync timestamp is involved here.
                CreateResults(usedValues, usedValues.GetType(), ref returnClass, null, null, null);
                return Ok(returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
                return Ok(returnClass);
            }
        }

        /// <summary>
        /// Get bulls semen serial no for offline sync
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(List<BullSemenSerialNo>))]
        [IncludeInApiExplorer]
        [Route("api/insemination/bulls/semenserial/offline")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetOfflineBullSemenSerialNo([FromBody] SyncTime syncTime)
        {
            var returnClass = new Models.ReturnClass();

            try
            {
                var inseminationRepository = new InseminationRepository(GetSqlConnectionStringFromUser());
                // The database time is stamped before the semen serial query, in the same order as
                // the other offline actions, so all three return a timestamp taken just before
                // their read.
                syncTime.timeToSync = inseminationRepository.getDBTimeString();
                var results = inseminationRepository.GetAllInsemBullsSemen(syncTime);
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
