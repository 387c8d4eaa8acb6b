/*
 * Reads the SetDocText table through a SetDocTextRepository built per request from the caller's
 * connection string, either whole or as the one row chosen by anQId. Each result is wrapped in a
 * ReturnClass through CreateResults or CreateResult. Any exception becomes success false with its
 * message, and the reply is still HTTP 200.
 */
using System;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Repository;

namespace VetWebApi.Controllers
{
    [ApiExplorerSettings(IgnoreApi = false)]

    public class SetDocTextController : BaseController
    {
        /// <summary>
        /// GET: Returns SetDocText table
        /// </summary>
        /// <returns>SetDocText table</returns>
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [IncludeInApiExplorer]
        [Route("api/set-doc-text")]
        public IHttpActionResult GetAll()
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                SetDocTextRepository repository = new SetDocTextRepository(this.GetSqlConnectionStringFromUser());
                var results = repository.GetAll();
                // results.GetType() throws if the repository returns null, which sends the request
                // into the catch with that exception's message.
                CreateResults(results, results.GetType(), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }

        /// <summary>
        /// GET: Returns SetDocText for anQId
        /// </summary>
        /// <param name="anQId">The requested Q id</param>
        /// <returns>One SetDocText</returns>
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [IncludeInApiExplorer]
        [Route("api/set-doc-text/{anQId}")]
        public IHttpActionResult GetByQId(int anQId)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                SetDocTextRepository repository = new SetDocTextRepository(this.GetSqlConnectionStringFromUser());
                var results = repository.GetByQId(anQId);
                // The type is named explicitly instead of calling GetType on the result, so this
                // line itself never dereferences results, unlike GetAll above.
                CreateResult(results, typeof(VetWebApi.Models.SetDocText), ref returnClass);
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
