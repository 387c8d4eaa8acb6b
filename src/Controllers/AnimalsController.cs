/*
 * Exposes HTTP endpoints over AnimalRepository for offline synchronization of animals, deleted
 * animals, animal specialities and type orientations, plus id generation and inserts. Every action
 * builds a fresh repository from the connection string given by GetSqlConnectionStringFromUser,
 * makes one repository call and packs the outcome into a ReturnClass. The sync actions follow one
 * order: read the database time string, store it in the request's timeToSync, query with that
 * SyncTime, then hand the same string to CreateResults. Exceptions are caught and reported inside
 * ReturnClass, and each action answers through Ok.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Animals;
using VetWebApi.Repository;

namespace VetWebApi.Controllers
{
    public class AnimalsController : BaseController
    {
        // POST: api/animals/offline
        [HttpPost]
        [ResponseType(typeof(List<Models.Animal>))]
        [Route("api/animals/offline")]
        [IncludeInApiExplorer]
        [Stopwatch]
        public async Task<IHttpActionResult> GetOffline([FromBody] SyncTime syncTime)
        {
            // rc is the single response envelope; the catch block and CreateResults both write
            // into it, and it is returned whether or not the work succeeded.
            var rc = new ReturnClass();
            try
            {
                var rep = new AnimalRepository(GetSqlConnectionStringFromUser());
                // Overwrites whatever timeToSync the client sent with the database's own time
                // string before the query runs, so the repository call receives that value; a null
                // body makes this line throw, and the catch turns that into an error response.
                syncTime.timeToSync = rep.getDBTimeString();
                var animalCollection = await rep.GetAllAnimalsOffline(syncTime);

                // Passes the collection's runtime type and the same database time string, with the
                // two nulls filling the parameters between them.
                CreateResults(animalCollection, animalCollection.GetType(), ref rc, null, null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                // Only the exception message reaches the client; the exception type and stack
                // trace are dropped.
                rc.error = e.Message;
                rc.success = false;
            }

            // Ok sends HTTP 200 even after a caught exception, so callers must read rc.success
            // rather than the status code.
            return Ok(rc);
        }

        // POST: api/animals/deleted
        [HttpPost]
        [ResponseType(typeof(List<Models.Animal>))]
        [Route("api/animals/deleted")]
        [IncludeInApiExplorer]
        [Stopwatch]
        public async Task<IHttpActionResult> GetDeleted([FromBody] SyncTime syncTime)
        {
            var rc = new ReturnClass();
            try
            {
                var rep = new AnimalRepository(GetSqlConnectionStringFromUser());
                // Same order as GetOffline: the database time is stored before GetDeletedAnimals
                // reads the SyncTime.
                syncTime.timeToSync = rep.getDBTimeString();
                var deletedAnimals = await rep.GetDeletedAnimals(syncTime);

                CreateResults(deletedAnimals, deletedAnimals.GetType(), ref rc, null, null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        // POST: api/animals/deleted/offline
        [HttpPost]
        [ResponseType(typeof(List<int>))]
        [Route("api/animals/deleted/offline")]
        [IncludeInApiExplorer]
        [Stopwatch]
        public async Task<IHttpActionResult> GetDeletedOffline([FromBody] SyncTime syncTime)
        {
            var rc = new ReturnClass();
            try
            {
                var rep = new AnimalRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = rep.getDBTimeString();
                // The route documents a List<int> response here, and CreateResults receives the
                // runtime type of whatever GetDeletedAnimalsOffline returns.
                var deletedAnimals = await rep.GetDeletedAnimalsOffline(syncTime);

                CreateResults(deletedAnimals, deletedAnimals.GetType(), ref rc, null, null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        // POST: api/animalspeciality/offline
        [HttpPost]
        [ResponseType(typeof(List<AnimalSpeciality>))]
        [Route("api/animalspeciality/offline")]
        [IncludeInApiExplorer]
        [Stopwatch]
        public async Task<IHttpActionResult> GetOfflineAnimalSpeciality([FromBody] SyncTime syncTime)
        {
            var rc = new ReturnClass();
            try
            {
                var rep = new AnimalRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = rep.getDBTimeString();
                var animalSpeciality = await rep.GetAllAnimalSpecialityOffline(syncTime);

                CreateResults(animalSpeciality, animalSpeciality.GetType(), ref rc, null, null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        // POST: api/animaltypeorientation/offline
        [HttpPost]
        [ResponseType(typeof(List<AnimalSpeciality>))]
        [Route("api/animaltypeorientation/offline")]
        [IncludeInApiExplorer]
        [Stopwatch]
        public async Task<IHttpActionResult> GetOfflineAnimalTypeOrientation([FromBody] SyncTime syncTime)
        {
            var rc = new ReturnClass();
            try
            {
                var rep = new AnimalRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = rep.getDBTimeString();
                var animalTypeOrientation = await rep.GetAllAnimalTypeOrientatinOffline(syncTime);

                CreateResults(animalTypeOrientation, animalTypeOrientation.GetType(), ref rc, null, null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        // GET: api/animals/autogeneratedid/aaa123
        [ResponseType(typeof(Models.Animal))]
        [Route("api/animals/autogeneratedid/{acId}")]
        [IncludeInApiExplorer]
        public async Task<IHttpActionResult> GetAutogeneratedId(string acId)
        {
            var rc = new ReturnClass();
            try
            {
                var rep = new AnimalRepository(GetSqlConnectionStringFromUser());
                // Wraps the generated value in an anonymous object so the response exposes it
                // under an acId property rather than as a bare value.
                dynamic resultUcn = new { acId = rep.GetacIdForInsert(acId) };
                // CreateResult, the singular form, takes one object, unlike the sync actions that
                // use CreateResults.
                CreateResult(resultUcn, resultUcn.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        // Upsert: api/animals/add
        [HttpPut]
        [ResponseType(typeof(Models.Animal))]
        [Route("api/animals/add")]
        [IncludeInApiExplorer]
        public async Task<IHttpActionResult> Post([FromBody]Models.Animal animal)
        {
            var rc = new ReturnClass();
            try
            {
                var rep = new AnimalRepository(GetSqlConnectionStringFromUser());
                bool repRet = rep.InsertAnimalOther(animal);

                // Only the repository's boolean is reported; when it is false rc.error stays
                // unset, so a failed insert carries no message.
                rc.success = repRet;
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }


        // api/animals/addvolosanimal/{acSubject}/{acGmid}
        [HttpPost]
        [ResponseType(typeof(IEnumerable<VolosAnimal>))]
        [Route("api/animals/addvolosanimal/{acSubject}/{acGmid}")]
        [IncludeInApiExplorer]
        public async Task<IHttpActionResult> Post(string acSubject, string acGmid, [FromBody]IEnumerable<VolosAnimal> animals)
        {
            var rc = new ReturnClass();
            try
            {
                var rep = new AnimalRepository(GetSqlConnectionStringFromUser());
                string msg = "";
                // Route values acSubject and acGmid and the body list go to one repository call,
                // which returns success and passes back a message through msg.
                bool repret = rep.InsertUpdateVolosAnimal(animals, acSubject, acGmid, out msg, false);

                rc.success = repret;
                // rc.error is copied from msg on both outcomes, so a successful call can still
                // carry text in error.
                rc.error = msg;
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }
    }
}
