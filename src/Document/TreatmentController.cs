/*
 * Serves the treatment endpoints of the web API: writing, deleting and linking treatment records,
 * reading treatment, insemination, item and owner history, and handing offline clients rows since
 * a sync time. Each action builds a repository from the caller's SQL connection string, makes one
 * repository call and returns a ReturnClass through Ok. Failures therefore arrive as success false
 * with an error message, not as an HTTP error status. Writes copy the repository's boolean and out
 * message. Reads pass the returned object and its runtime type to CreateResult. Offline reads
 * first stamp SyncTime with the database time. No state survives between requests.
 */
namespace VetWebApi.Document
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Web.Http;
    using VetWebApi.Models.Treatment;
    using VetWebApi.Models;
    using VetWebApi.Models.Animals;
    using VetWebApi.Models.Treatment.New;
    using VetWebApi.Repository.Invoice;
    using System.Web.Http.Description;
    using Attributes;
    using VetWebApi.Repository.General;
    using VetWebApi.Controllers;
    using System.Threading.Tasks;

    /// <summary>
    /// Holds no fields of its own. GetSqlConnectionStringFromUser is called anew in every action,
    /// so each request works against the connection string resolved for its own caller, and no
    /// repository object is shared across requests.
    /// </summary>
    public class TreatmentController : BaseController
    {
        /// <summary>
        /// Obsolete only raises warnings for C# code that calls this method. Web API still routes
        /// POST api/treatment/new here, so clients of that URL keep reaching Insert.
        /// </summary>
        [Obsolete("Do not use it at all costs")]
        [HttpPost]
        [ResponseType(typeof(VetWebApi.Models.Treatment.New.TreatmentHead))]
        [IncludeInApiExplorer]
        [Route("api/treatment/new")]
        public async Task<IHttpActionResult> PostTreatment([FromBody]TreatmentWrapper treatment)
        {
            // rc is the single response object for every outcome. The catch below overwrites its
            // error and success, so a thrown exception and a repository that reports false look
            // alike to the client except for the message text.
            ReturnClass rc = new ReturnClass();

            try
            {
                string errorMsg = "";
                NewTreatmentRepository treatRepo = new NewTreatmentRepository(GetSqlConnectionStringFromUser());
                // Calls Insert, the older name of the insert that api/treatment/insert makes
                // through InsertOrUpdateWithTempTables.
                var success = treatRepo.Insert(treatment, out errorMsg);
                // Nothing here checks the boolean or the message. rc.error carries whatever text
                // Insert assigned to errorMsg, even when success is true.
                rc.success = success;
                rc.error = errorMsg;
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            // Ok produces a 200 response in every branch, including after an exception, so callers
            // must read rc.success to detect failure.
            return Ok(rc);
        }

        /// <summary>
        /// ResponseType only describes a payload for API documentation. The body actually
        /// serialized is the ReturnClass rc built below.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(VetWebApi.Models.Treatment.New.TreatmentHead))]
        [IncludeInApiExplorer]
        [Route("api/treatment/insert")]
        public async Task<IHttpActionResult> InsertTreatment([FromBody]TreatmentWrapper treatment)
        {
            // Although the method is async, nothing in it is awaited. The whole body therefore
            // runs synchronously on the request thread, and the task it returns is already
            // complete.
            ReturnClass rc = new ReturnClass();

            try
            {
                string errorMsg = "";
                // A fresh repository is built for this request alone, so two callers posting at
                // once write through separate repository objects with their own connection
                // strings.
                NewTreatmentRepository treatRepo = new NewTreatmentRepository(GetSqlConnectionStringFromUser());
                // Passing true is the only thing that separates this insert from UpdateTreatment,
                // which calls the same InsertOrUpdateWithTempTables with false. Any change to how
                // the repository reads that flag affects both routes.
                var success = treatRepo.InsertOrUpdateWithTempTables(treatment, true, out errorMsg);
                rc.success = success;
                rc.error = errorMsg;
            }
            catch (Exception e)
            {
                // Only the exception's own message is kept. The stack trace and inner exceptions
                // are dropped, so a wrapped database error shows just the outer message.
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }


        /// <summary>
        /// Deletion is a POST with the key taken from the URL path rather than from the body. acKey
        /// arrives as the raw route segment and is passed to DeleteTreatment unchanged, with no
        /// check here for empty or malformed keys.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(VetWebApi.Models.Treatment.New.TreatmentHead))]
        [IncludeInApiExplorer]
        [Route("api/treatment/delete/{acKey}")]

        public async Task<IHttpActionResult> DeleteTreatment(string acKey)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                string errorMsg = "";
                NewTreatmentRepository treatRepo = new NewTreatmentRepository(GetSqlConnectionStringFromUser());
                bool success = treatRepo.DeleteTreatment(acKey, out errorMsg);
                rc.success = success;
                rc.error = errorMsg;
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(VetWebApi.Models.Treatment.New.TreatmentHead))]
        [IncludeInApiExplorer]
        [Route("api/treatment/update")]
        public async Task<IHttpActionResult> UpdateTreatment([FromBody]TreatmentWrapper treatment)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                string errorMsg = "";
                NewTreatmentRepository treatRepo = new NewTreatmentRepository(GetSqlConnectionStringFromUser());

                // This is the same call as InsertTreatment except for the false flag. The boolean
                // result and errorMsg are copied into rc exactly as for an insert.
                var success = treatRepo.InsertOrUpdateWithTempTables(treatment, false, out errorMsg);
                rc.success = success;
                rc.error = errorMsg;
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        /// <summary>
        /// Takes a whole collection of link rows and hands it to TreatmentRepository in one call.
        /// The repository alone decides what happens when some items succeed and others fail; this
        /// action only reports the single boolean it returns. A missing body reaches the repository
        /// as null without any check here.
        /// </summary>
        [HttpPost]
        [IncludeInApiExplorer]
        [Route("api/treatment/linkedMoveTreatment")]
        public async Task<IHttpActionResult> PostLinked([FromBody]IEnumerable<LinkTreatmentAnimalBillingMoveItem> linkedItems)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                string errorMsg = "";
                // Link rows and serial numbers are written through TreatmentRepository, while full
                // treatment writes above go through NewTreatmentRepository.
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());

                bool success = treatRepo.InsertLinkedItems(linkedItems, out errorMsg);
                rc.success = success;
                rc.error = errorMsg;
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        /// <summary>
        /// Has the same shape as PostLinked but for serial-number rows. The items sequence is
        /// passed through unchecked, so handling of duplicates or empty input rests with
        /// InsertTreatmentAnimalBillingSerialNo.
        /// </summary>
        [HttpPost]
        [IncludeInApiExplorer]
        [Route("api/treatment/serialNo")]
        public async Task<IHttpActionResult> PostSerial([FromBody]IEnumerable<TreatmentAnimalBillingSerialNo> items)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                string errorMsg = "";
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());

                bool success = treatRepo.InsertTreatmentAnimalBillingSerialNo(items, out errorMsg);
                rc.success = success;
                rc.error = errorMsg;
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        /// <summary>
        /// Returns whatever GetAllHistoryForAnimal yields for the posted TreatmentHistoryData. The
        /// filters travel in a POST body rather than in the URL.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(IEnumerable<Models.Treatment.TreatmentAnimal>))]
        [IncludeInApiExplorer]
        [Route("api/treatment/history")]
        public async Task<IHttpActionResult> GetStateHistoryForAnimal([FromBody]TreatmentHistoryData historyData)
        {
            
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                var treatments = treatRepo.GetAllHistoryForAnimal(historyData);

                // GetType is called on the returned object, so a null result from the repository
                // throws a NullReferenceException here. The catch turns that into success false
                // with that exception's message. An empty collection is not null and passes
                // through normally.
                CreateResult(treatments, treatments.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        [HttpGet]
        [ResponseType(typeof(IEnumerable<TreatmentWrapper>))]
        [IncludeInApiExplorer]
        [Route("api/treatment/history/list/{acDocType}")]
        public async Task<IHttpActionResult> GetGeneralTreatmentHistory(string acDocType)
        {

            ReturnClass rc = new ReturnClass();

            try
            {
                NewTreatmentRepository treatRepo = new NewTreatmentRepository(GetSqlConnectionStringFromUser());
                // The second argument is fixed at 100 and cannot be changed by the caller; only
                // acDocType comes from the request.
                var treatments = treatRepo.GetTreatments(acDocType, 100);

                CreateResult(treatments, treatments.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        /// <summary>
        /// Reads through NewTreatmentRepository.GetTreatmentByAcKey. By contrast, GET
        /// api/treatment/{acKey} passes its acKey to TreatmentRepository.getTreatmentDetails and
        /// declares Models.Treatment.TreatmentHead instead of TreatmentWrapper.
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(TreatmentWrapper))]
        [IncludeInApiExplorer]
        [Route("api/treatment/history/details/{acKey}")]
        public async Task<IHttpActionResult> GetTreatmentDetails(string acKey)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                NewTreatmentRepository treatRepo = new NewTreatmentRepository(GetSqlConnectionStringFromUser());
                var treatment = treatRepo.GetTreatmentByAcKey(acKey);

                CreateResult(treatment, treatment.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }


        [HttpGet]
        [ResponseType(typeof(TreatmentWrapper))]
        [IncludeInApiExplorer]
        [Route("api/treatment/consolidation/{client}")]
        public async Task<IHttpActionResult> GetTreatmentsForConsolidation(string client)
        {
            ReturnClass rc = new ReturnClass();

            try
            {

                NewTreatmentRepository treatRepo = new NewTreatmentRepository(GetSqlConnectionStringFromUser());
                // The result is the collection of keys that GetConsolidatedTreatmentsAcKeys
                // returns for the client route segment, not full treatment objects.
                var acKeys = treatRepo.GetConsolidatedTreatmentsAcKeys(client);

                CreateResult(acKeys, acKeys.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(IEnumerable<Models.Bill.MoveItem>))]
        [IncludeInApiExplorer]
        [Route("api/treatment/item/history")]
        public async Task<IHttpActionResult> GetItemHistoryForAnimal([FromBody]TreatmentHistoryData historyData)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                // Uses the same TreatmentHistoryData body as api/treatment/history but calls
                // GetItemHistoryForAnimal, so one filter type drives both treatment history and
                // item history.
                var moveItems = treatRepo.GetItemHistoryForAnimal(historyData);

                CreateResult(moveItems, moveItems.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        /// <summary>
        /// Returns the animals that GetAnimalsOnTreatment finds for the given TreatmentHistoryData.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(IEnumerable<Models.Treatment.TreatmentAnimal>))]
        [IncludeInApiExplorer]
        [Route("api/treatment/history/animals")]
        public async Task<IHttpActionResult> GetAnimalsOnTreatment([FromBody]TreatmentHistoryData historyData)
        {
            // A null result from GetAnimalsOnTreatment is reported through the catch as success
            // false, not as an empty list.
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                var animals = treatRepo.GetAnimalsOnTreatment(historyData);

                CreateResult(animals, animals.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }


        [HttpPost]
        [ResponseType(typeof(IEnumerable<OwnerTreatmentHistory>))]
        [IncludeInApiExplorer]
        [Route("api/treatment/owner/history")]
        public async Task<IHttpActionResult> GetTreatmentHistoryForOwner([FromBody]TreatmentHistoryData historyData)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                // Owner history takes the same TreatmentHistoryData body as the animal reads.
                // Which of its fields matter is decided inside GetAllHistoryForOwner.
                var treatments = treatRepo.GetAllHistoryForOwner(historyData);

                CreateResult(treatments, treatments.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        /// <summary>
        /// The route spells the parameter acwarehouse while the method names it acWarehouse. Web
        /// API matches route values to parameters without regard to case, so the segment still
        /// binds.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(List<VaccinationType>))]
        [IncludeInApiExplorer]
        [Route("api/treatment/vaccinationtypeoffline/{acwarehouse}")]
        public async Task<IHttpActionResult> GetVaccinationTypeOffline([FromBody]SyncTime syncTime, string acWarehouse)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());

                // Overwrites whatever timeToSync the client sent with the value from
                // getDBTimeString before the query runs. The same SyncTime object is then passed
                // to the query, so the repository receives the new value rather than the client's.
                // That string is also handed to CreateResults as the last argument.
                syncTime.timeToSync = treatRepo.getDBTimeString();

                var vaccinations = treatRepo.GetAllVaccinationTypeOffline(syncTime, acWarehouse);

                CreateResults(vaccinations, vaccinations.GetType(),ref rc, null, null , syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<TreatmentAnimalInseminationHistory>))]
        [IncludeInApiExplorer]
        [Route("api/treatment/history/offline/insemination")]
        public async Task<IHttpActionResult> GetOfflineInseminations([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());

                // If the body is missing, syncTime is null and this assignment throws. The catch
                // then reports the NullReferenceException message with success false, and no query
                // is run.
                syncTime.timeToSync = treatRepo.getDBTimeString();

                var inseminations = treatRepo.GetAllInseminationHistoryOffline(syncTime);

                CreateResults(inseminations, inseminations.GetType(), ref rc, null, null , syncTime.timeToSync);


            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<TreatmentAnimalInsurance>))]
        [IncludeInApiExplorer]
        [Route("api/treatment/animal/insurance/offline/")]

        public async Task<IHttpActionResult> GetOfflineInsuranceAnimal([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();
            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                // The stamp is taken in a separate call before the read, so it marks a point no
                // later than the start of GetAllInsurancesForAnimalOffline.
                syncTime.timeToSync = treatRepo.getDBTimeString();
                var insurance = treatRepo.GetAllInsurancesForAnimalOffline(syncTime);

                CreateResults(insurance, insurance.GetType(), ref rc, null, null , syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpGet]
        [ResponseType(typeof(IEnumerable<TreatmentAnimalInsemination>))]
        [IncludeInApiExplorer]
        [Route("api/treatment/history/insemination/{acId}")]
        public async Task<IHttpActionResult> GetDocumentHistoryForAnimal(string acId)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                // Serves insemination history for the animal id in the URL through
                // GetAllInseminationHistoryForAnimal, whatever the action's own name suggests.
                var treatments = treatRepo.GetAllInseminationHistoryForAnimal(acId);

                CreateResult(treatments, treatments.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        [HttpGet]
        [ResponseType(typeof(IEnumerable<TreatmentAnimalRptInsemination>))]
        [IncludeInApiExplorer]
        [Route("api/treatment/history/repeatinsemination/{acId}")]
        public async Task<IHttpActionResult> GetRepeatInseminationHistoryForAnimal(string acId)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                // This is the repeat-insemination counterpart of the previous action. The acId
                // route value is passed unchanged to GetAllRptInseminationHistoryForAnimal.
                var treatments = treatRepo.GetAllRptInseminationHistoryForAnimal(acId);

                CreateResult(treatments, treatments.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        [HttpGet]
        [ResponseType(typeof(VetWebApi.Models.Treatment.TreatmentHead))]
        [IncludeInApiExplorer]
        [Route("api/treatment/{acKey}")]
        public async Task<IHttpActionResult> GetAllDetails(string acKey)
        {
            // For an unknown key the outcome depends on getTreatmentDetails. A thrown exception
            // and a null result both end in success false via the catch.
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                // The name is fully qualified because both Models.Treatment and
                // Models.Treatment.New are imported and each has a TreatmentHead, so the bare name
                // would be ambiguous. This action uses the Models.Treatment one.
                VetWebApi.Models.Treatment.TreatmentHead ret = treatRepo.getTreatmentDetails(acKey);
                CreateResult(ret, ret.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpGet]
        [ResponseType(typeof(VetWebApi.Models.Treatment.TreatmentHead))]
        [IncludeInApiExplorer]
        [Route("api/treatment/frominvoice/{acKeyInvoice}")]
        public async Task<IHttpActionResult> GetAllDetailsFromInvoice(string acKeyInvoice)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                // Looks the treatment up by invoice key rather than by its own key. The result has
                // the same Models.Treatment.TreatmentHead type as GetAllDetails, so both routes
                // return the same shape.
                VetWebApi.Models.Treatment.TreatmentHead ret = treatRepo.getTreatmentDetailsFromInvoice(acKeyInvoice);
                CreateResult(ret, ret.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpGet]
        [ResponseType(typeof(CopyTreatmentWrapper))]
        [IncludeInApiExplorer]
        [Route("api/treatment/copytreatment/{acKey}")]
        public async Task<IHttpActionResult> getTreatmentCopy(string acKey)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                // This is the only awaited call in this controller. An exception from the returned
                // task is rethrown at the await, inside the try, so it is caught and reported like
                // the synchronous failures.
                var data = await treatRepo.getTreatmentCopy(acKey);
                CreateResult(data, data.GetType(), ref rc);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<VetWebApi.Models.Treatment.TreatmentHead>))]
        [IncludeInApiExplorer]
        [Route("api/offline/treatmenthead")]
        public async Task<IHttpActionResult> GetOfflineTreatmentHead([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = treatRepo.getDBTimeString();
                // Uses the Models.Treatment TreatmentHead, the same type GetAllDetails returns,
                // not the Models.Treatment.New one that the write routes declare.
                IEnumerable<VetWebApi.Models.Treatment.TreatmentHead> treatments = treatRepo.GetAllTreatmentHeadOffline(syncTime);

                CreateResults(treatments, treatments.GetType(), ref rc, null, null , syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }

            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<LinkTreatmentAnimalBillingMoveItem>))]
        [IncludeInApiExplorer]
        [Route("api/offline/treatment/animalbillingmoveitem")]
        public async Task<IHttpActionResult> GetOfflineTreatmenAnimalBillingMoveItem([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = treatRepo.getDBTimeString();
                // Each offline table has its own route and repository method. A client therefore
                // pulls each table with a separate request and gets a separately taken timestamp
                // for each one.
                var rows = treatRepo.GetAllTreatmentAnimalBillingMoveItems(syncTime);

                CreateResults(rows, rows.GetType(), ref rc, null,null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        /// <summary>
        /// Declares Models.Treatment.New.TreatmentAnimal, while the history reads declare
        /// Models.Treatment.TreatmentAnimal. Both namespaces are imported, so each reference is
        /// fully qualified.
        /// </summary>
        [HttpPost]
        [ResponseType(typeof(List<Models.Treatment.New.TreatmentAnimal>))]
        [IncludeInApiExplorer]
        [Route("api/offline/treatment/animal")]
        public async Task<IHttpActionResult> GetOfflineTreatmenAnimal([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = treatRepo.getDBTimeString();
                var rows = treatRepo.GetAllTreatmentAnimal(syncTime);

                CreateResults(rows, rows.GetType(), ref rc, null, null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<TreatmentAnimalBillingSerialNo>))]
        [IncludeInApiExplorer]
        [Route("api/offline/treatment/animalbillingserialno")]
        public async Task<IHttpActionResult> GetOfflineTreatmenAnimalBillingSerialNo([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = treatRepo.getDBTimeString();
                var rows = treatRepo.GetAllTreatmentAnimalBillingSerialNo(syncTime);

                CreateResults(rows, rows.GetType(), ref rc, null, null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<TreatmentAnimalInsemination>))]
        [IncludeInApiExplorer]
        [Route("api/offline/treatment/animalinsemination")]
        public async Task<IHttpActionResult> GetOfflineTreatmenAnimalInsemination([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = treatRepo.getDBTimeString();
                // These rows come from GetAllTreatmentAnimalInsemination, a different repository
                // method from GetAllInseminationHistoryOffline behind
                // api/treatment/history/offline/insemination.
                var rows = treatRepo.GetAllTreatmentAnimalInsemination(syncTime);

                CreateResults(rows, rows.GetType(), ref rc, null, null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<TreatmentAnimalRptInsemination>))]
        [IncludeInApiExplorer]
        [Route("api/offline/treatment/animalrptinsemination")]
        public async Task<IHttpActionResult> GetOfflineTreatmenAnimalRptInsemination([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = treatRepo.getDBTimeString();
                // Unlike api/treatment/history/repeatinsemination/{acId}, no animal id comes from
                // the route here; the repository receives only the posted SyncTime with its
                // replaced timeToSync.
                var rows = treatRepo.GetAllTreatmentAnimalRptInsemination(syncTime);

                CreateResults(rows, rows.GetType(), ref rc, null, null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<TreatmentAnimalState>))]
        [IncludeInApiExplorer]
        [Route("api/offline/treatment/animalstate")]
        public async Task<IHttpActionResult> GetOfflineTreatmenAnimalState([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = treatRepo.getDBTimeString();
                // An empty collection is not null, so it passes GetType and reaches CreateResults
                // with the fresh timestamp like any other result.
                var rows = treatRepo.GetAllTreatmentAnimalState(syncTime);

                CreateResults(rows, rows.GetType(), ref rc, null, null , syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<TreatmentAnimalState>))]
        [IncludeInApiExplorer]
        [Route("api/offline/treatment/animalvaccination")]
        public async Task<IHttpActionResult> GetOfflineTreatmenAnimalVaccination([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = treatRepo.getDBTimeString();
                // CreateResults is given the runtime type of what GetAllTreatmentAnimalVaccination
                // returns, not the type named in ResponseType.
                var rows = treatRepo.GetAllTreatmentAnimalVaccination(syncTime);

                CreateResults(rows, rows.GetType(), ref rc, null, null, syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<TreatmentAnimalBilling>))]
        [IncludeInApiExplorer]
        [Route("api/offline/treatment/animalbilling")]
        public async Task<IHttpActionResult> GetOfflineTreatmenAnimalBilling([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = treatRepo.getDBTimeString();
                // Billing rows are read separately from their move-item links and serial numbers.
                // Each of those lists carries the timestamp of its own request.
                var rows = treatRepo.GetAllTreatmentAnimalBilling(syncTime);

                CreateResults(rows, rows.GetType(), ref rc, null, null , syncTime.timeToSync);
            }
            catch (Exception e)
            {
                rc.error = e.Message;
                rc.success = false;
            }
            return Ok(rc);
        }

        [HttpPost]
        [ResponseType(typeof(List<TreatmentAnimalInsurance>))]
        [IncludeInApiExplorer]
        [Route("api/offline/treatment/insurance")]
        public async Task<IHttpActionResult> GetOfflineTreatmentInsurance([FromBody]SyncTime syncTime)
        {
            ReturnClass rc = new ReturnClass();

            try
            {
                TreatmentRepository treatRepo = new TreatmentRepository(GetSqlConnectionStringFromUser());
                syncTime.timeToSync = treatRepo.getDBTimeString();
                // Follows the same steps as the other offline reads.
                // api/treatment/animal/insurance/offline reaches a different method,
                // GetAllInsurancesForAnimalOffline, while declaring the same
                // TreatmentAnimalInsurance type.
                var rows = treatRepo.GetAllTreatmentAnimalInsurance(syncTime);

                CreateResults(rows, rows.GetType(), ref rc, null, null, syncTime.timeToSync);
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
