/*
 * Accepts a batch of GDPRLog entries over HTTP PUT and hands the whole list to
 * GDPRRepository.Insert, using the caller's connection string. The repository's boolean and its
 * out error text are copied straight into the ReturnClass. An exception instead yields success
 * false with its message, and the reply is HTTP 200 either way.
 */
using System;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Repository.Invoice;
using System.Collections.Generic;
using VetWebApi.Models.GDPR;

namespace VetWebApi.Controllers
{
    public class GDPRController : BaseController
    {
        /// <summary>
        /// This will be a post from the delete only
        /// </summary>
        [HttpPut]
        [ResponseType(typeof(GDPRLog))]
        [IncludeInApiExplorer]
        [Route("api/GDPRS")]
        public async System.Threading.Tasks.Task<IHttpActionResult> Post([FromBody] IEnumerable<GDPRLog> logList)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                string errorString = "";
                GDPRRepository repository = new GDPRRepository(this.GetSqlConnectionStringFromUser());
                var success = repository.Insert(logList, out errorString);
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
