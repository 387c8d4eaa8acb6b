/*
 * Serves endpoints for SetFiscalCounter records: list all, look up by anQId, by anUserIns or by
 * year, create one, and change a record's type. Each action opens a SetFiscalCounterRepository on
 * the connection string from GetSqlConnectionStringFromUser, makes one call, and returns a
 * ReturnClass via Ok, turning exceptions into success = false with the message in error. The read
 * actions fill the envelope through CreateResults or CreateResult, while Create and UpdateType set
 * results and success themselves.
 */
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Repository;

namespace VetWebApi.Controllers
{
    [ApiExplorerSettings(IgnoreApi = false)]
    public class SetFiscalCounterController : BaseController
    {
        // GET api/fiscal-counter
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/fiscal-counter")]
        [IncludeInApiExplorer]
        public IHttpActionResult GetAll()
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SetFiscalCounterRepository(GetSqlConnectionStringFromUser());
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

        // GET api/fiscal-counter/{anQId}
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/fiscal-counter/{anQId}")]
        [IncludeInApiExplorer]
        public IHttpActionResult GetByQId(int anQId)
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SetFiscalCounterRepository(GetSqlConnectionStringFromUser());
                var entity = rep.GetByQId(anQId);

                // Unlike entity.GetType(), typeof(SetFiscalCounter) does not depend on entity
                // being non-null.
                CreateResult(entity, typeof(SetFiscalCounter), ref result);
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }

        // GET api/fiscalcounter/{anUserIns}
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/fiscalcounter/{anUserIns}")]
        [IncludeInApiExplorer]
        public IHttpActionResult GetByAnUserIns(int anUserIns)
        {
            // This route uses the prefix fiscalcounter without a hyphen, which keeps it apart from
            // GetByQId's api/fiscal-counter/{anQId}; both take one int segment.
            var result = new ReturnClass();
            try
            {
                var rep = new SetFiscalCounterRepository(GetSqlConnectionStringFromUser());
                var entity = rep.GetByAnUserIns(anUserIns);

                CreateResult(entity, typeof(SetFiscalCounter), ref result);
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }

        // GET api/fiscal-counter/by-year/{anYear}
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/fiscal-counter/by-year/{anYear}")]
        [IncludeInApiExplorer]
        public IHttpActionResult GetByYear(int anYear)
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SetFiscalCounterRepository(GetSqlConnectionStringFromUser());
                var entity = rep.GetByYear(anYear);

                // The year lookup is passed on as a single SetFiscalCounter, so GetByYear is
                // handled as yielding one record.
                CreateResult(entity, typeof(SetFiscalCounter), ref result);
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }

        // POST api/fiscal-counter
        [HttpPost]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/fiscal-counter")]
        [IncludeInApiExplorer]
        public IHttpActionResult Create([FromBody] SetFiscalCounter fiscalCounter)
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SetFiscalCounterRepository(GetSqlConnectionStringFromUser());
                // The inserting user id comes from the body's own anUserIns field; a null body
                // throws here and is reported through the catch.
                var newAutoId = rep.Insert(fiscalCounter, fiscalCounter.anUserIns);

                // Only the new key is returned, under the name anQId, not the stored record.
                result.results = new { anQId = newAutoId };
                result.success = true;
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }

        // PUT api/fiscal-counter/{anQId}/type
        [HttpPut]
        [ResponseType(typeof(ReturnClass))]
        [Route("api/fiscal-counter/{anQId}/type")]
        [IncludeInApiExplorer]
        public IHttpActionResult UpdateType(int anQId, [FromBody] SetFiscalCounterUpdateTypeRequest request)
        {
            var result = new ReturnClass();
            try
            {
                var rep = new SetFiscalCounterRepository(GetSqlConnectionStringFromUser());
                // anQId comes from the route, while the new type and the changing user come from
                // the body.
                var updated = rep.UpdateType(anQId, request.anType, request.anUserChg);
                result.success = updated;
                // A false result from UpdateType gets a fixed error text instead of leaving error
                // empty.
                if (!updated)
                {
                    result.error = "Zapis nije pronađen ili nije ažuriran.";
                }
            }
            catch (System.Exception e)
            {
                result.error = e.Message;
                result.success = false;
            }

            return Ok(result);
        }
    }

    /// <summary>
    /// Body for the type-change request; both fields are non-nullable ints, so an omitted field
    /// binds as 0.
    /// </summary>
    public class SetFiscalCounterUpdateTypeRequest
    {
        public int anType { get; set; }
        public int anUserChg { get; set; }
    }
}
