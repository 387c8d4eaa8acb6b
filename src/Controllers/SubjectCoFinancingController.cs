/*
 * Provides list, lookup, create, update and delete endpoints for SubjectCoFinancing records
 * through SubjectCoFinancingRepository, opened per request on the connection string from
 * GetSqlConnectionStringFromUser. Collections (all, by subject, by ident) go through
 * CreateResults, and single records and boolean outcomes go through CreateResult with a fixed
 * type. Before writing, the controller fills the timestamps itself: Create fills them only when
 * left at their default, while Update always stamps adTimeChg and takes the key from the route.
 * Every action answers with Ok, turning exceptions into success = false.
 */
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Repository;

namespace VetWebApi.Controllers
{
    [ApiExplorerSettings(IgnoreApi = false)]
    public class SubjectCoFinancingController : BaseController
    {
        // GET api/subject-co-financing
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/subject-co-financing")]
        [IncludeInApiExplorer]
        public IHttpActionResult GetAll()
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SubjectCoFinancingRepository(GetSqlConnectionStringFromUser());
                var collection = rep.GetAll();

                CreateResults(collection, collection.GetType(), ref result);
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }

        // GET api/subject-co-financing/{anQId}
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/subject-co-financing/{anQId}")]
        [IncludeInApiExplorer]
        public IHttpActionResult GetById(int anQId)
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SubjectCoFinancingRepository(GetSqlConnectionStringFromUser());
                var entity = rep.GetById(anQId);

                // typeof(SubjectCoFinancing) keeps this call independent of GetById returning a
                // non-null entity.
                CreateResult(entity, typeof(SubjectCoFinancing), ref result);
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }

        // GET api/subject-co-financing/by-subject/{anSubjectQId}
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/subject-co-financing/by-subject/{anSubjectQId}")]
        [IncludeInApiExplorer]
        public IHttpActionResult GetBySubjectQId(int anSubjectQId)
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SubjectCoFinancingRepository(GetSqlConnectionStringFromUser());
                var collection = rep.GetBySubjectQId(anSubjectQId);

                // collection.GetType() needs a non-null collection; a null return would throw here
                // and be reported through the catch.
                CreateResults(collection, collection.GetType(), ref result);
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }

        // GET api/subject-co-financing/by-ident/{anIdentQId}
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/subject-co-financing/by-ident/{anIdentQId}")]
        [IncludeInApiExplorer]
        public IHttpActionResult GetByIdentQId(int anIdentQId)
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SubjectCoFinancingRepository(GetSqlConnectionStringFromUser());
                var collection = rep.GetByIdentQId(anIdentQId);

                CreateResults(collection, collection.GetType(), ref result);
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }

        // POST api/subject-co-financing
        [HttpPost]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/subject-co-financing")]
        [IncludeInApiExplorer]
        public IHttpActionResult Create([FromBody] SubjectCoFinancing subjectCoFinancing)
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SubjectCoFinancingRepository(GetSqlConnectionStringFromUser());
                // A body without adTimeIns binds it to default(DateTime), which is
                // DateTime.MinValue; only then is the server's local time substituted, so a time
                // supplied by the client is kept.
                if (subjectCoFinancing.adTimeIns == default(System.DateTime))
                {
                    subjectCoFinancing.adTimeIns = System.DateTime.Now;
                }
                if (subjectCoFinancing.adTimeChg == default(System.DateTime))
                {
                    // The two stamps are separate DateTime.Now reads, so they can differ slightly.
                    subjectCoFinancing.adTimeChg = System.DateTime.Now;
                }
                var createdEntity = rep.Insert(subjectCoFinancing);

                // The entity returned by Insert is sent back, not just its key.
                CreateResult(createdEntity, typeof(SubjectCoFinancing), ref result);
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }

        // PUT api/subject-co-financing/{anQId}
        [HttpPut]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/subject-co-financing/{anQId}")]
        [IncludeInApiExplorer]
        public IHttpActionResult Update(int anQId, [FromBody] SubjectCoFinancing subjectCoFinancing)
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SubjectCoFinancingRepository(GetSqlConnectionStringFromUser());
                // The route id overrides any anQId in the body, so the record updated is always
                // the one named in the URL.
                subjectCoFinancing.anQId = anQId;
                // Unlike Create, adTimeChg is stamped unconditionally, so a client value for it is
                // ignored.
                subjectCoFinancing.adTimeChg = System.DateTime.Now;
                var updated = rep.Update(subjectCoFinancing);

                // The boolean from Update becomes the result payload itself rather than being
                // copied into success.
                CreateResult(updated, typeof(bool), ref result);
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }

        // DELETE api/subject-co-financing/{anQId}
        [HttpDelete]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/subject-co-financing/{anQId}")]
        [IncludeInApiExplorer]
        public IHttpActionResult Delete(int anQId)
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SubjectCoFinancingRepository(GetSqlConnectionStringFromUser());
                var deleted = rep.Delete(anQId);

                // As with Update, the boolean from Delete is the payload, typed as bool.
                CreateResult(deleted, typeof(bool), ref result);
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }
    }
}
