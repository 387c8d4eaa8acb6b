/*
 * Web API endpoints that return code book data for a client's offline sync: payment methods, all
 * code books, tax types, municipalities and postal entries. Each POST action builds a connection
 * string for the calling user through the base controller and reads the current database time into
 * syncTime.timeToSync. It then fetches the data using syncTime and wraps it in a ReturnClass.
 * Every exception is caught and reported as success false with its message, so each action answers
 * through Ok.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Controllers;
using VetWebApi.Helpers;
using VetWebApi.Models;
using VetWebApi.Models.Bill;
using static VetWebApi.Models.InvoiceCodeBooked;
using VetWebApi.Repository;

namespace VetWebApi.Controllers.Animal
{
    [RoutePrefix("api/codebooks")]
    public class CodeBooksController : BaseController
    {

        [HttpPost]
        [Route("paymentmethod")]
        [ResponseType(typeof(List<PaymentMethod>))]
        [IncludeInApiExplorer]
        public async Task<IHttpActionResult> GetOfflinePaymentMethods([FromBody] SyncTime syncTime)
        {
            var returnData = new ReturnClass();

            try
            {


                // The connection string is built for the current user by
                // GetSqlConnectionStringFromUser from BaseController.
                String connString = GetSqlConnectionStringFromUser();
                var repo = new CodebookRepository(connString);
                // The database time is stored in syncTime before the query runs, and the same
                // value is handed back with the results.
                syncTime.timeToSync = repo.getDBTimeString();
                var result = repo.GetAllInvoiceCodeBooksOffline(syncTime);

                // The runtime type of result is passed along with the new sync time.
                CreateResults(result, result.GetType(), ref returnData, null, null, syncTime.timeToSync);

            }
            catch (Exception ex)
            {

                // Only the exception message reaches the client; the HTTP status stays 200.
                returnData.error = ex.Message;
                returnData.success = false;
            }


            return Ok(returnData);
        }

        [HttpPost]
        [Route("offline")]
        [ResponseType(typeof(Codebooks))]
        [IncludeInApiExplorer]
        public async Task<IHttpActionResult> GetOffline([FromBody] SyncTime syncTime)
        {


            var returnData = new ReturnClass();

            try
            {
                

                String connString = GetSqlConnectionStringFromUser();
                var repo = new CodebookRepository(connString);
                syncTime.timeToSync = repo.getDBTimeString();
               
                
               
               
                 // GetOffline fetches all code books in one call rather than one list.
                 var result = repo.GetAllOffline(syncTime);

                // The single Codebooks result goes through CreateResult, not CreateResults as the
                // list endpoints use.
                CreateResult(result, result.GetType(), ref returnData, syncTime.timeToSync);


            }
            catch (Exception ex)
            {
                returnData.error = ex.Message;
                returnData.success = false;
            }

         

            return Ok(returnData);
        }

        [HttpPost]
        [Route("taxtype")]
        [ResponseType(typeof(TaxType))]
        [IncludeInApiExplorer]
        public async Task<IHttpActionResult> GetOfflineTaxType([FromBody] SyncTime syncTime)
        {


            var returnData = new ReturnClass();

            try
            {


                String connString = GetSqlConnectionStringFromUser();
                var repo = new CodebookRepository(connString);
                // Same order as the other endpoints: the sync time is read first, then tax types
                // are fetched with it.
                syncTime.timeToSync = repo.getDBTimeString();
                var result = repo.GetAllTaxTypeOffline(syncTime);

                CreateResults(result, result.GetType(), ref returnData, null, null, syncTime.timeToSync);


            }
            catch (Exception ex)
            {
                returnData.error = ex.Message;
                returnData.success = false;
            }



            return Ok(returnData);
        }

        [HttpPost]
        [Route("offline/municipalities")]
        [ResponseType(typeof(List<Municipality>))]
        [IncludeInApiExplorer]
        public async Task<IHttpActionResult> GetOfflineMuncipalities([FromBody] SyncTime syncTime)
        {


            var returnData = new ReturnClass();

            try
            {


                String connString = GetSqlConnectionStringFromUser();
                var repo = new CodebookRepository(connString);
                syncTime.timeToSync = repo.getDBTimeString();
                // Municipalities are fetched with the sync time just stored in syncTime.
                var result = repo.GetAllOfflineMuncipalities(syncTime);

                CreateResults(result, result.GetType(),  ref returnData, null, null, syncTime.timeToSync);


            }
            catch (Exception ex)
            {
                returnData.error = ex.Message;
                returnData.success = false;
            }



            return Ok(returnData);
        }

        [HttpPost]
        [Route("offline/postal")]
        [ResponseType(typeof(List<MunicipalityCity>))]
        [IncludeInApiExplorer]
        public async Task<IHttpActionResult> GetOfflinePostal([FromBody] SyncTime syncTime)
        {


            var returnData = new ReturnClass();

            try
            {


                String connString = GetSqlConnectionStringFromUser();
                var repo = new CodebookRepository(connString);
                syncTime.timeToSync = repo.getDBTimeString();
                // Postal entries follow the same steps, and their errors are likewise returned
                // inside returnData.
                var result = repo.GetAllOfflinePostal(syncTime);

                CreateResults(result, result.GetType(), ref returnData, null, null, syncTime.timeToSync);


            }
            catch (Exception ex)
            {
                returnData.error = ex.Message;
                returnData.success = false;
            }



            return Ok(returnData);
        }
    }
}
