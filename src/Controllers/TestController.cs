/*
 * Diagnostic endpoints for checking that the service answers and how it reports results and
 * errors. Every action except testErrorHandling returns a ReturnClass with HTTP 200;
 * testErrorHandling maps a requested status number to a framework result or throws. GetCurrentTime
 * is the one action that touches the database: it runs a raw getDate() query through
 * BaseRepository so the web server's clock and SQL Server's clock can be compared. Several actions
 * carry AllowAnonymous; GetCurrentTime does not and uses the caller's connection string.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Repository;

namespace VetWebApi.Controllers
{
    public class TestController : BaseController
    {

        /// <summary>
        /// GET: Test this API is running
        /// URL Exmaple: http://localhost:59602/api/test
        /// </summary>
        /// <returns>A string saying "ok".</returns>
        [HttpGet]
        [ResponseType(typeof(string))]
        [IncludeInApiExplorer]
        [AllowAnonymous]
        [Route("api/test")]
        public async System.Threading.Tasks.Task<IHttpActionResult> Get()
        {


            ReturnClass returnClass = new ReturnClass();
            try
            {
                var result = "OK Private server";
                // The result is a fixed string, so the catch can only fire if CreateResult itself
                // throws.
                CreateResult(result, result.GetType(), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }

        /// <summary>
        /// GET: Test this response <br></br>
        /// URL Exmaple: http://localhost:59602/api/testping
        /// </summary>
        /// <returns>Empty array" string.</returns>
        [HttpGet]
        [ResponseType(typeof(string))]
                [AllowAnonymous]
        [Route("api/testping")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetTestPing()
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                // An empty string as the result keeps the data part of the reply as small as
                // possible.
                var result = "";
                CreateResult(result, result.GetType(), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }

        /// <summary>
        /// GET: Get Sync time
        /// URL Exmaple: http://localhost:59602/api/test/time
        /// </summary>
        /// <returns>The local time and the sql server time.</returns>
        [HttpGet]
        [ResponseType(typeof(string))]
        [IncludeInApiExplorer]
        [Route("api/test/time")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetCurrentTime()
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                // DBTime
                BaseRepository repository = new BaseRepository(GetSqlConnectionStringFromUser());
                // GenericSelect yields a sequence, and First() takes the single row getDate()
                // produces; an empty sequence would throw InvalidOperationException into the
                // catch.
                DateTime sqlTime = repository.GenericSelect<DateTime>("select getDate()", null).First();
                // Local Time
                var t = DateTime.Now;
                // Rebuilds DateTime.Now with kind Unspecified so the value is no longer marked as
                // local time.
                var localTime = SetKind(t, DateTimeKind.Unspecified);
                // localTime.GetType(), which is DateTime, is passed as the type even though the
                // value sent is an anonymous object holding both times.
                CreateResult(new { BrowserTime = localTime, SqlTime = sqlTime } , localTime.GetType(), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }
        /// <summary>
        /// Copies DT field by field into a new DateTime with the requested kind. Only whole
        /// milliseconds survive, so 10:15:30.1234567 becomes 10:15:30.123.
        /// </summary>
        public DateTime SetKind(DateTime DT, DateTimeKind DTKind)
        {
            return new DateTime(DT.Year, DT.Month, DT.Day, DT.Hour, DT.Minute, DT.Second, DT.Millisecond, DTKind);
        }
        /// <summary>
        /// GET: Returns an empty result.
        /// URL Exmaple: http://localhost:59602/api/test/errorlog
        /// </summary>
        /// <returns>An empty result.</returns>
        [HttpGet]
        [ResponseType(typeof(string))]
        [IncludeInApiExplorer]
        [AllowAnonymous]
        [Route("api/test/errorlog")]
        [Stopwatch]
        public async System.Threading.Tasks.Task<IHttpActionResult> testLogging(string errorMesage)
        {
            // errorMesage is never read; the reply is a new ReturnClass in whatever state its
            // constructor leaves it.
            ReturnClass returnClass = new ReturnClass();
            return Ok(returnClass);
        }

        /// <summary>
        /// GET: This Method is for testing.         
        /// </summary>
        /// <returns>Exceptions and reactions</returns>
        [HttpGet]
        [ResponseType(typeof(string))]
        [IncludeInApiExplorer]
        [AllowAnonymous]
        [Route("api/test/errors")]
        public async System.Threading.Tasks.Task<IHttpActionResult> testErrorHandling(int httpStatus)
        {
            ReturnClass returnClass = new ReturnClass();

            // The query value is matched against HttpStatusCode numbers. 400, 401, 404 and 500
            // return the framework's bare results, 501 throws NotImplementedException out of the
            // action, and any other value, such as 418, gets 404 with the message "Error not
            // found".
            switch (httpStatus)
            {
                case (int)System.Net.HttpStatusCode.BadRequest:
                    return BadRequest();
                case (int)System.Net.HttpStatusCode.Unauthorized:
                    return Unauthorized();
                case (int)System.Net.HttpStatusCode.NotFound:
                    return NotFound();
                case (int)System.Net.HttpStatusCode.InternalServerError:
                    return InternalServerError();
                case (int)System.Net.HttpStatusCode.NotImplemented:
                    // There is no try block here, so the exception leaves the action and the Web
                    // API pipeline decides the response.
                    throw new NotImplementedException();
                default:
                    return NotFound("Error not found");
            }
        }
        
        /// <summary>
        /// An exmaple for API calling. no other use.         
        /// </summary>
        /// <returns>V1 or V2</returns>
        [HttpGet]
        [ResponseType(typeof(string))]
        [IncludeInApiExplorer]
        [AllowAnonymous]
        [Stopwatch]
        [Obsolete("Will no longer supported")]
        [Route("api/v1/test/v")]
        public async System.Threading.Tasks.Task<IHttpActionResult> versionTest()
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                // results is set directly rather than through CreateResult, so success keeps
                // whatever value the constructor gave it.
                returnClass.results = "V1";
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }

        /// <summary>
        /// An exmaple for API calling. no other use.         
        /// </summary>
        /// <returns>V1 or V2</returns>
        [HttpGet]
        [ResponseType(typeof(string))]
        [IncludeInApiExplorer]
        [AllowAnonymous]
        [Stopwatch]
        [Route("api/v2/test/v")]
        public async System.Threading.Tasks.Task<IHttpActionResult> versionTest2()
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                // Mirrors versionTest under the v2 route. Only the route segment and the returned
                // text differ, which lets a client see which version answered.
                returnClass.results = "V2";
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
