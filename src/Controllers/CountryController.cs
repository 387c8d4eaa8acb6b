/*
 * Exposes three read endpoints for country data. Each one builds a CountryRepository from the
 * caller's connection string and wraps the outcome in a ReturnClass. Any exception is caught, its
 * message is stored in error and success is set false, but the reply is still HTTP 200, so clients
 * must check success. GetCountries first stamps the request with the database server's time, then
 * queries with the client's sync time and hands that stamp to CreateResults along with the rows.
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

    public class CountryController : BaseController
    {
        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [IncludeInApiExplorer]
        [Route("api/country/currency")]
        public IHttpActionResult GetCurrency(string acCountry)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                CountryRepository repository = new CountryRepository(this.GetSqlConnectionStringFromUser());
                var result = repository.GetCurrencyByCountry(acCountry);
                // typeof(string) is passed as the declared type whatever GetCurrencyByCountry
                // returns; GetCountry below does the same with GetCountryByQId.
                CreateResult(result, typeof(string), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }

        [HttpGet]
        [ResponseType(typeof(ReturnClass))]
        [IncludeInApiExplorer]
        [Route("api/country/by-qid")]
        public IHttpActionResult GetCountry(int anQId)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                CountryRepository repository = new CountryRepository(this.GetSqlConnectionStringFromUser());
                var result = repository.GetCountryByQId(anQId);
                CreateResult(result, typeof(string), ref returnClass);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }

        /// <summary>
        /// POST: Get all countries changed after syncTime
        /// </summary>
        /// <returns>The Country entities</returns>
        [HttpPost]
        [ResponseType(typeof(ReturnClass))]
        [IncludeInApiExplorer]
        [Route("api/countries")]
        public IHttpActionResult GetCountries([FromBody] SyncTime syncTime)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                CountryRepository cr = new CountryRepository(this.GetSqlConnectionStringFromUser());
                // Overwrites whatever timeToSync the client sent. Taking the server stamp before
                // the query means any change made while GetAllCountries runs is later than the
                // stamp. A null body makes this line throw, and the catch reports the message.
                syncTime.timeToSync = cr.getDBTimeString(); //get the time the query execute (time on the sql server)

                var results = cr.GetAllCountries(syncTime);

                CreateResults(results, results.GetType(), ref returnClass, timeToSync: syncTime.timeToSync);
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
