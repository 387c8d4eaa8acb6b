/*
 * Returns clinical examination notes for a client's offline copy. GetOffline takes the database
 * time from ClinicalExaminationNotesRepository, runs the offline query with it, and hands the list
 * and the time to CreateResults. Any exception, including a missing request body, gives a 200
 * reply with success false.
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
    public class ClinicalExaminationNotesController : BaseController
    {
        [HttpPost]
        [ResponseType(typeof(List<ClinicalExaminationNote>))]
        [IncludeInApiExplorer]
        [Route("api/clinicalexaminationnotes/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody]SyncTime syncTime)
        {
            var result = new ReturnClass();
            try
            {
                var repo = new ClinicalExaminationNotesRepository(GetSqlConnectionStringFromUser());
                // The value is replaced before GetAllClinicalExaminationNotesOffline runs, so the
                // query sees the server's time rather than the client's.
                syncTime.timeToSync = repo.getDBTimeString();
                var lists = repo.GetAllClinicalExaminationNotesOffline(syncTime);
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
