/*
 * Returns parasitological examination records for offline clients. The database time is read first
 * and passed back as timeToSync alongside the records through CreateResults.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Controllers;
using VetWebApi.Models;
using VetWebApi.Models.Treatment;
using VetWebApi.Repository.Invoice;

namespace VetWebApi.Document
{
    public class ParasitologicalExaminationController : BaseController
    {
        // POST api/paraexam/offline
        [HttpPost]
        [ResponseType(typeof(List<ParasitologicalExamination>))]
        [IncludeInApiExplorer]
        [Route("api/paraexam/offline")]
        public async Task<IHttpActionResult> GetOfflineParasitologicalExamination([FromBody] SyncTime syncTime)
        {
            var rc = new ReturnClass();
            try
            {
                var repository = new ParasitologicalExaminationRepository(this.GetSqlConnectionStringFromUser());
                // The client's timeToSync is overwritten with the database's own time before the
                // fetch, and the repository receives this altered syncTime; a null body throws
                // here and ends up in the catch as an error message.
                syncTime.timeToSync = repository.getDBTimeString();
                var paraexams = repository.GetAllParasitologicalExaminationOffline(syncTime);
                this.CreateResults(paraexams, paraexams.GetType(), ref rc, timeToSync: syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                rc.error = ex.Message;
                rc.success = false;
            }

            return this.Ok(rc);
        }
    }
}
