/*
 * Serves prescriptions and prescription medicines through one controller: reads by animal, by key
 * or by name, offline sync reads, and create, update and delete for each. Every action builds a
 * PrescriptionRepository from the caller's SQL connection string and wraps its answer in a
 * ReturnClass. Most actions first fetch the user's connection data and copy its GUID into the
 * envelope; the two offline actions skip that step and instead stamp the SyncTime with the
 * database clock. Lists go through CreateResults and single objects through CreateResult. A null
 * single object or a false write result becomes success=false with a fixed message, exceptions
 * become their message, and the HTTP status is 200 throughout.
 */
using Description = System.Web.Http.Description;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Prescription;
using VetWebApi.Repository.Prescription;

namespace VetWebApi.Controllers.Prescription
{
    /// <summary>
    /// All routes share the api/prescription prefix. Where a GET path could match both a literal
    /// segment such as medicines and the {key} parameter, Web API attribute routing ranks the
    /// literal first.
    /// </summary>
    public class PrescriptionController : BaseController
    {
        #region GET requests

        /// <summary>
        /// Returns all prescriptions for an animal
        /// </summary>
        [HttpGet]
        [Description.ResponseType(typeof(List<AnimalsPrescription>))]
        [IncludeInApiExplorer]
        [Route("api/prescription/animal/{animalId}")]
        public async Task<IHttpActionResult> GetPrescriptionsByAnimal(string animalId)
        {
            // Filled on every path and returned with Ok whatever happens inside the try.
            var returnObj = new ReturnClass();

            try
            {
                // Fetched before the repository is built. If this call throws, guid stays unset
                // and the catch reports the message.
                var userData = GetUserConnectionDataAndToken();
                // The user's GUID is copied in first, so it is present in the response even when
                // the later query fails.
                returnObj.guid = userData.GUID;
                // The connection string and the user data come from two separate BaseController
                // calls.
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.GetPrescriptionsByAnimalId(animalId);
                // No check for an empty list is made here; the outcome rests on CreateResults and
                // on whether an exception is thrown.
                CreateResults(result, result.GetType(), ref returnObj);
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        /// <summary>
        /// Returns a single prescription by key
        /// </summary>
        [HttpGet]
        [Description.ResponseType(typeof(AnimalsPrescription))]
        [IncludeInApiExplorer]
        [Route("api/prescription/{key}")]
        public async Task<IHttpActionResult> GetPrescriptionByKey(string key)
        {
            var returnObj = new ReturnClass();

            try
            {
                // The same user lookup and GUID copy as the other single-record reads.
                var userData = GetUserConnectionDataAndToken();
                returnObj.guid = userData.GUID;
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.GetPrescriptionByKey(key);
                // Null means no prescription has that key. CreateResult is reached only with a
                // real object, because result.GetType() would throw on null.
                if (result != null)
                    CreateResult(result, result.GetType(), ref returnObj);
                else
                {
                    // The not-found case is reported as success=false with a fixed message, still
                    // inside a 200 response.
                    returnObj.success = false;
                    returnObj.error = "Recept nije pronađen";
                }
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        /// <summary>
        /// Collects new prescriptions since last update time for offline data
        /// </summary>
        [HttpPost]
        [Description.ResponseType(typeof(List<AnimalsPrescription>))]
        [IncludeInApiExplorer]
        [Route("api/prescription/offline")]
        public async Task<IHttpActionResult> GetPrescriptionsOffline([FromBody] SyncTime syncTime)
        {
            // Unlike the other reads, this action does not look up user data, so the response
            // carries no guid.
            var returnObj = new ReturnClass();

            try
            {
                var repo = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                // The database time replaces the client's value before the query runs and is later
                // passed to CreateResults. A missing body makes syncTime null, which fails here
                // and falls into the catch.
                syncTime.timeToSync = repo.getDBTimeString();
                var result = repo.GetPrescriptionsOffline(syncTime);
                // The trailing argument hands the database time to CreateResults; the two nulls
                // are passed as null.
                CreateResults(result, result.GetType(), ref returnObj, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        #endregion

        #region POST/PUT/DELETE requests for prescriptions

        /// <summary>
        /// Creates a new prescription
        /// </summary>
        [HttpPost]
        [Description.ResponseType(typeof(bool))]
        [IncludeInApiExplorer]
        [Route("api/prescription")]
        public async Task<IHttpActionResult> CreatePrescription([FromBody] AnimalsPrescription prescription)
        {
            // Create path: the posted prescription goes straight to InsertPrescription, with no
            // checks in the controller.
            var returnObj = new ReturnClass();

            try
            {
                var userData = GetUserConnectionDataAndToken();
                returnObj.guid = userData.GUID;
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.InsertPrescription(prescription);
                returnObj.success = result;
                // A false return gets a fixed creation-failed message; true leaves error
                // untouched.
                if (!result)
                    returnObj.error = "Greška prilikom kreiranja recepta";
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        /// <summary>
        /// Updates an existing prescription
        /// </summary>
        [HttpPut]
        [Description.ResponseType(typeof(bool))]
        [IncludeInApiExplorer]
        [Route("api/prescription")]
        public async Task<IHttpActionResult> UpdatePrescription([FromBody] AnimalsPrescription prescription)
        {
            // Same shape as creation, but calls UpdatePrescription on HTTP PUT to the same route.
            var returnObj = new ReturnClass();

            try
            {
                var userData = GetUserConnectionDataAndToken();
                returnObj.guid = userData.GUID;
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.UpdatePrescription(prescription);
                returnObj.success = result;
                // Only a false result sets the fixed update-failed message.
                if (!result)
                    returnObj.error = "Greška prilikom ažuriranja recepta";
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        /// <summary>
        /// Deletes a prescription
        /// </summary>
        [HttpDelete]
        [Description.ResponseType(typeof(bool))]
        [IncludeInApiExplorer]
        [Route("api/prescription/{key}")]
        public async Task<IHttpActionResult> DeletePrescription(string key)
        {
            // DELETE on api/prescription/{key}. It shares its template with GetPrescriptionByKey
            // and is told apart only by the HTTP verb.
            var returnObj = new ReturnClass();

            try
            {
                var userData = GetUserConnectionDataAndToken();
                returnObj.guid = userData.GUID;
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.DeletePrescription(key);
                returnObj.success = result;
                // A false result from DeletePrescription gets the fixed delete-failed message.
                if (!result)
                    returnObj.error = "Greška prilikom brisanja recepta";
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        #endregion

        #region GET requests for medicines

        /// <summary>
        /// Returns all prescription medicines
        /// </summary>
        [HttpGet]
        [Description.ResponseType(typeof(List<PrescriptionMedicine>))]
        [IncludeInApiExplorer]
        [Route("api/prescription/medicines")]
        public async Task<IHttpActionResult> GetAllMedicines()
        {
            // GET api/prescription/medicines also fits api/prescription/{key}, but the literal
            // segment is ranked first, so this action answers that path.
            var returnObj = new ReturnClass();

            try
            {
                var userData = GetUserConnectionDataAndToken();
                returnObj.guid = userData.GUID;
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.GetAllMedicines();
                // The list of every medicine, packed without a sync time.
                CreateResults(result, result.GetType(), ref returnObj);
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        /// <summary>
        /// Returns all active prescription medicines
        /// </summary>
        [HttpGet]
        [Description.ResponseType(typeof(List<PrescriptionMedicine>))]
        [IncludeInApiExplorer]
        [Route("api/prescription/medicines/active")]
        public async Task<IHttpActionResult> GetActiveMedicines()
        {
            // Same as GetAllMedicines, except the list comes from GetActiveMedicines. The path
            // medicines/active is ranked ahead of medicines/{name}.
            var returnObj = new ReturnClass();

            try
            {
                var userData = GetUserConnectionDataAndToken();
                returnObj.guid = userData.GUID;
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.GetActiveMedicines();
                CreateResults(result, result.GetType(), ref returnObj);
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        /// <summary>
        /// Returns a single medicine by name
        /// </summary>
        [HttpGet]
        [Description.ResponseType(typeof(PrescriptionMedicine))]
        [IncludeInApiExplorer]
        [Route("api/prescription/medicines/{name}")]
        public async Task<IHttpActionResult> GetMedicineByName(string name)
        {
            // A GET for medicines/active is routed to GetActiveMedicines, so this action serves
            // every other name under medicines/.
            var returnObj = new ReturnClass();

            try
            {
                var userData = GetUserConnectionDataAndToken();
                returnObj.guid = userData.GUID;
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.GetMedicineByName(name);
                // Null from the repository means no medicine has that name. The guard keeps
                // GetType from being called on a null reference.
                if (result != null)
                    CreateResult(result, result.GetType(), ref returnObj);
                else
                {
                    returnObj.success = false;
                    returnObj.error = "Lijek nije pronađen";
                }
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        /// <summary>
        /// Collects prescription medicines since last update time for offline data
        /// </summary>
        [HttpPost]
        [Description.ResponseType(typeof(List<PrescriptionMedicine>))]
        [IncludeInApiExplorer]
        [Route("api/prescription/medicines/offline")]
        public async Task<IHttpActionResult> GetMedicinesOffline([FromBody] SyncTime syncTime)
        {
            // Offline read of medicines, following the same steps as GetPrescriptionsOffline and,
            // like it, putting no guid in the response.
            var returnObj = new ReturnClass();

            try
            {
                var repo = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                // The database time is stamped into syncTime before GetMedicinesOffline reads with
                // it.
                syncTime.timeToSync = repo.getDBTimeString();
                var result = repo.GetMedicinesOffline(syncTime);
                CreateResults(result, result.GetType(), ref returnObj, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        #endregion

        #region POST/PUT/DELETE requests for medicines

        /// <summary>
        /// Creates a new medicine
        /// </summary>
        [HttpPost]
        [Description.ResponseType(typeof(bool))]
        [IncludeInApiExplorer]
        [Route("api/prescription/medicines")]
        public async Task<IHttpActionResult> CreateMedicine([FromBody] PrescriptionMedicine medicine)
        {
            // Create for medicines. It is a POST to the same path that GET uses for the full list,
            // separated only by the verb.
            var returnObj = new ReturnClass();

            try
            {
                var userData = GetUserConnectionDataAndToken();
                returnObj.guid = userData.GUID;
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.InsertMedicine(medicine);
                returnObj.success = result;
                // A false result from InsertMedicine gets the fixed creation-failed message.
                if (!result)
                    returnObj.error = "Greška prilikom kreiranja lijeka";
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        /// <summary>
        /// Updates an existing medicine
        /// </summary>
        [HttpPut]
        [Description.ResponseType(typeof(bool))]
        [IncludeInApiExplorer]
        [Route("api/prescription/medicines")]
        public async Task<IHttpActionResult> UpdateMedicine([FromBody] PrescriptionMedicine medicine)
        {
            // PUT on the medicines path; the result of the repository's UpdateMedicine is passed
            // straight through as success.
            var returnObj = new ReturnClass();

            try
            {
                var userData = GetUserConnectionDataAndToken();
                returnObj.guid = userData.GUID;
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.UpdateMedicine(medicine);
                returnObj.success = result;
                if (!result)
                    returnObj.error = "Greška prilikom ažuriranja lijeka";
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        /// <summary>
        /// Deletes a medicine
        /// </summary>
        [HttpDelete]
        [Description.ResponseType(typeof(bool))]
        [IncludeInApiExplorer]
        [Route("api/prescription/medicines/{name}")]
        public async Task<IHttpActionResult> DeleteMedicine(string name)
        {
            // Medicines are deleted by name rather than by key. The four-segment path does not
            // overlap the prescription delete route.
            var returnObj = new ReturnClass();

            try
            {
                var userData = GetUserConnectionDataAndToken();
                returnObj.guid = userData.GUID;
                var r = new PrescriptionRepository(GetSqlConnectionStringFromUser());
                var result = r.DeleteMedicine(name);
                returnObj.success = result;
                // Only a false result from DeleteMedicine sets the fixed delete-failed message.
                if (!result)
                    returnObj.error = "Greška prilikom brisanja lijeka";
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            // As everywhere else, the status is 200 and the outcome is carried in success and
            // error.
            return Ok(returnObj);
        }

        #endregion
    }
}
