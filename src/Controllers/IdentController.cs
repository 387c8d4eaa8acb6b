using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Bill;
using VetWebApi.Models.PeopleAndSubject;
using VetWebApi.Models.Treatment;
using VetWebApi.Repository.Document;

namespace VetWebApi.Controllers
{
    /// <summary>
    /// Controller for item (Ident) data. Every action answers HTTP 200 with a ReturnClass; failures
    /// are reported through its success and error fields, so clients must check success rather than
    /// the status code.
    /// </summary>
    public class IdentController : BaseController
    {
        /// <summary>
        /// Get Idents For Offline (used by OfficeManager)
        /// </summary>
        /// <param name="acWarehouse">from where post</param>
        /// <param name="syncTime">last syncTime for data to updated (for full refresh from now it syncTime = null) </param>
        /// <returns>The Ident entities updated after syncTime</returns>
        [HttpPost]
        [ResponseType(typeof(List<Ident>))]
        [IncludeInApiExplorer]
        [Route("api/offline/ident/{acWarehouse}")]
        public async Task<IHttpActionResult> GetOffline(string acWarehouse, [FromBody]SyncTime syncTime)
        {
            // A body that fails to bind leaves syncTime null; the assignment then throws and the
            // caller gets success = false with the exception message.
            ReturnClass returnClass = new ReturnClass();
            try
            {
                var repository = new IdentRepository(this.GetSqlConnectionStringFromUser());
                // The sync mark is read from the SQL server clock before the query runs, so rows
                // changed while the query executes fall after it and are fetched again on the next
                // sync instead of being skipped. The client is expected to send this value back as
                // its next syncTime.
                syncTime.timeToSync =
                    repository.getDBTimeString(); //get the time the query execute (time on the sql server)

                // The warehouse from the route narrows the set; the price-list action passes null
                // here to get every warehouse.
                var results = repository.GetAllIdentsOfflineFromFunction(acWarehouse, syncTime);

                // timeToSync travels with the results so the client can store it as its next sync
                // point.
                CreateResults(results, results.GetType(), ref returnClass, timeToSync: syncTime.timeToSync);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }

        /// <summary>
        /// Get Ident by warehouse for OM
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(List<Ident>))]
        [IncludeInApiExplorer]
        [Route("api/ident/warehouse/{acWarehouse}")]
        public async Task<IHttpActionResult> GetWarehouseIdents(string acWarehouse)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                // This action takes no SyncTime, so it always returns the warehouse's full set.
                var repository = new IdentRepository(this.GetSqlConnectionStringFromUser());
                var results = repository.GetAllWarehouseIdentsFromFunction(acWarehouse);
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
        /// Same as GetOffline, except that no warehouse filter is applied; acWarehouse is part of
        /// the route but is not used.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(List<Ident>))]
        [IncludeInApiExplorer]
        [Route("api/offline/ident/pricelist/{acWarehouse}")]
        public async Task<IHttpActionResult> GetOfflineIdentsFroPriceList(string acWarehouse, [FromBody]SyncTime syncTime)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                var repository = new IdentRepository(this.GetSqlConnectionStringFromUser());
                syncTime.timeToSync =
                    repository.getDBTimeString(); //get the time the query execute (time on the sql server)

                // A null warehouse here stands for no warehouse filter.
                var results = repository.GetAllIdentsOfflineFromFunction(null, syncTime);
                CreateResults(results, results.GetType(), ref returnClass, timeToSync: syncTime.timeToSync);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }
        /// <summary>
        /// this is for OM for departments non abs
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(List<SerialNo>))]
        [IncludeInApiExplorer]
        [Route("api/offline/serials/offline/{acWarehouse}")]
        public async Task<IHttpActionResult> GetAllSerialNumbersOffline([FromBody]SyncTime syncTime, string acWarehouse)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                var repository = new IdentRepository(this.GetSqlConnectionStringFromUser());
                syncTime.timeToSync =
                    repository.getDBTimeString(); //get the time the query execute (time on the sql server)

                // Unlike the Ident calls, here syncTime comes before the warehouse.
                var results = repository.GetSerialNumbersOffline(syncTime, acWarehouse);
                CreateResults(results, results.GetType(), ref returnClass, timeToSync: syncTime.timeToSync);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }

        /// <summary>
        /// Get SetItemType for Offline (used by OfficeManager)
        /// </summary>
        /// <param name="syncTime">last syncTime for data to updated (for full refresh from now it syncTime = null) </param>
        /// <returns>The SetItemType entities updated after syncTime</returns>
        [HttpPost]
        [ResponseType(typeof(List<SetItemType>))]
        [IncludeInApiExplorer]
        [Route("api/ident/setitemtype")]
        public async Task<IHttpActionResult> GetOfflineSetItemType([FromBody]SyncTime syncTime)
        {
            // The same sync-stamp pattern as GetOffline, with no warehouse filter.
            ReturnClass returnClass = new ReturnClass();
            try
            {
                var repository = new IdentRepository(this.GetSqlConnectionStringFromUser());
                syncTime.timeToSync =
                    repository.getDBTimeString(); //get the time the query execute (time on the sql server)

                var results = repository.GetAllISetItemTypeOffline(syncTime);


                CreateResults(results, results.GetType(), ref returnClass, timeToSync: syncTime.timeToSync);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }

        /// <summary>
        /// Get SetProdSt for Offline (used by OfficeManager)
        /// </summary>
        /// <param name="syncTime">last syncTime for data to updated (for full refresh from now it syncTime = null) </param>
        /// <returns>The SetProdSt entities updated after syncTime</returns>
        [HttpPost]
        [ResponseType(typeof(List<Ident>))]
        [IncludeInApiExplorer]
        [Route("api/offline/prodst")]
        public async Task<IHttpActionResult> GetOfflineProdSt([FromBody]SyncTime syncTime)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                var repository = new IdentRepository(this.GetSqlConnectionStringFromUser());
                syncTime.timeToSync =
                    repository.getDBTimeString(); //get the time the query execute (time on the sql server)

                var results = repository.GetAllIProdStOffline(syncTime);


                CreateResults(results, results.GetType(), ref returnClass, timeToSync: syncTime.timeToSync);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }

        /// <summary>
        /// Get SetItemVet for Offline (used by Office Manager)
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(List<SetItemVET>))]
        [IncludeInApiExplorer]
        [Route("api/offline/setItemVet")]
        public async Task<IHttpActionResult> GetOfflineSetItemVet([FromBody]SyncTime syncTime)
        {
            // This repository call is awaited. Most of the other actions here are marked async but
            // run synchronously.
            ReturnClass rc = new ReturnClass();
            try
            {
                var repository = new IdentRepository(this.GetSqlConnectionStringFromUser());
                syncTime.timeToSync =
                    repository.getDBTimeString(); //get the time the query execute (time on the sql server)

                // The call is awaited before CreateResults so that results holds the finished
                // list, not the task.
                var results = await repository.GetAllISetItemVetOffline(syncTime);
                CreateResults(results, results.GetType(), ref rc, timeToSync: syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        /// <summary>
        /// Get ContractPrices for Offline (used by OfficeManager)
        /// </summary>
        /// <param name="syncTime">last syncTime for data to updated (for full refresh from now it syncTime = null) </param>
        /// <returns>The ContractPrice entities updated after syncTime</returns>
        [HttpPost]
        [ResponseType(typeof(List<ContractPrice>))]
        [IncludeInApiExplorer]
        [Route("api/offline/contractPrices")]
        public async Task<IHttpActionResult> GetOfflineContractPrices([FromBody]SyncTime syncTime)
        {
            // Contract prices use the same server-time sync mark, so the client's next call
            // resumes from here.
            ReturnClass returnClass = new ReturnClass();
            try
            {
                var repository = new IdentRepository(this.GetSqlConnectionStringFromUser());
                syncTime.timeToSync =
                    repository.getDBTimeString(); //get the time the query execute (time on the sql server)

                var results = repository.GetAllContractPrices(syncTime);


                CreateResults(results, results.GetType(), ref returnClass, timeToSync: syncTime.timeToSync);
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }


        /// <summary>
        /// Fetches an Ident by it's Id from the currnet warehouse.
        /// Will calculate the price if it's a formula or specific for a price list.
        /// Used by all.
        /// </summary>
        /// <param name="ident">The Ident parameters</param>
        /// <returns>The Ident entities with calculated price</returns>
        [HttpPost]
        [ResponseType(typeof(IEnumerable<MoveCash>))]
        [IncludeInApiExplorer]
        [Route("api/ident/formula")]
        public async Task<IHttpActionResult> getItemPriceCalculated([FromBody]IdentCalculatePriceParams ident)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                var errorString = "";
                var repository = new IdentRepository(this.GetSqlConnectionStringFromUser());
                // Runs before the price calculation; what it sets is not visible here, so it stays
                // ahead of GetItemPriceCalculated.
                repository.getIsUnicode();
                var idents = repository.GetItemPriceCalculated(ident);

                // A single result is returned instead of a list, and there is no sync stamp
                // because prices are calculated on each call.
                CreateResult(idents, idents.GetType(), ref returnClass);
                // success is set after CreateResult, so a successful calculation always reports
                // true, whatever CreateResult set.
                returnClass.success = true;
                returnClass.error = errorString;
            }
            catch (Exception e)
            {
                returnClass.error = e.Message;
                returnClass.success = false;
            }
            return Ok(returnClass);
        }




        /// <summary>
        /// GET: Gets Offline LinkItemToVets by SyncTime.
        /// </summary>
        /// <param name="syncTime">SyncTime for getting only after date!</param>
        /// <returns>The LinkItemToVet entities after synctime</returns>
        [HttpPost]
        [ResponseType(typeof(List<Ident>))]
        [IncludeInApiExplorer]
        [Route("api/ident/linktovet/offline")]
        public async Task<IHttpActionResult> GetOfflineLinkItemToVet([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();
            try
            {
                // The server time is taken before the awaited query, as in the other offline
                // actions.
                var repository = new IdentRepository(this.GetSqlConnectionStringFromUser());
                syncTime.timeToSync =
                    repository.getDBTimeString(); //get the time the query execute (time on the sql server)

                var results = await repository.GetLinkItemToVetOffline(syncTime);
                CreateResults(results, results.GetType(), ref rc, timeToSync: syncTime.timeToSync);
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
