/*
 * Returns diagnose records for a client's offline copy in the same three steps as the other
 * offline endpoints: read the database time, query with it, then pass the results and the time to
 * CreateResults.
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
    public class DiagnoseController : BaseController
    {

        [HttpPost]
        [ResponseType(typeof(List<Diagnose>))]
        [IncludeInApiExplorer]
        [Route("api/diagnose/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody]SyncTime syncTime)
        {
            var result = new ReturnClass();
            try
            {
                var repo = new DiagnoseRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = repo.getDBTimeString();
                var lists = repo.GetAllDiagnoseOffline(syncTime);
                CreateResults(lists, lists.GetType(), ref result, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                // Errors are reported in the body, not in the status: Ok is still returned below,
                // with the exception message and success false.
                result.error = ex.Message;
                result.success = false;
            };
            return Ok(result);
        }
    }
    
}
