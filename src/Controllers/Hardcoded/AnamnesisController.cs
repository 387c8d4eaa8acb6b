/*
 * Returns anamnesis records for a client's offline copy, stamped with the database's own time.
 * GetOffline reads that time, queries AnamnesisRepository with it, and passes the list and the
 * time to CreateResults. Any failure still answers 200, with success false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Repository;
using VetWebApi.Attributes;
using VetWebApi.Models;
using System;

namespace VetWebApi.Controllers.Hardcoded
{
    public class AnamnesisController : BaseController
    {

        [HttpPost]
        [ResponseType(typeof(List<Anamnesis>))]
        [IncludeInApiExplorer]
        [Route("api/anamnesis/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody]SyncTime syncTime)
        {
            var result = new ReturnClass();
            try
            {
                var repo = new AnamnesisRepository(GetSqlConnectionStringFromUser());
                // The client-sent timeToSync is overwritten before the query runs, so the
                // repository and the response both use the server's time instead of the client's.
                syncTime.timeToSync = repo.getDBTimeString();
                var lists = repo.GetAllAnamnesis(syncTime);
                CreateResults(lists, lists.GetType(), ref result, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };
            return Ok(result);
        }
    }
    
}
