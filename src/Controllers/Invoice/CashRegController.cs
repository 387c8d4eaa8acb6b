/*
 * Exposes the cash-register HTTP endpoints. Every action builds a fresh CashRegRepository from the
 * connection string returned by GetSqlConnectionStringFromUser, makes one repository call, and
 * wraps the outcome in a ReturnClass. Any exception is caught and turned into an error message
 * with success set to false, so every action answers through Ok whether or not the work succeeded.
 * Lists go through CreateResults and single reports through CreateResult, each given the runtime
 * type of the value. The actions are marked async but await nothing, so they run synchronously.
 */
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Bill;
using VetWebApi.Models.Register;

namespace VetWebApi.Controllers.Invoice
{
    /// <summary>
    /// Holds no fields, so nothing is shared between requests; each action opens its own
    /// repository.
    /// </summary>
    public class CashRegController : BaseController
    {        

        /// <summary>
        /// Inserts the posted CashRegWrapper at api/cashregister; the response reports only success
        /// or an error, not the stored data.
        /// </summary>
        [HttpPost]
        [IncludeInApiExplorer]
        [ResponseType(typeof(CashRegWrapper))]
        [Route("api/cashregister")]
        public async Task<IHttpActionResult> Post([FromBody]CashRegWrapper cashRegWrapper)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                CashRegRepository cashRegRepository = new CashRegRepository(GetSqlConnectionStringFromUser());

                // Success is taken straight from Insert's boolean, so a false result without an
                // exception leaves error unset.
                returnClass.success = cashRegRepository.Insert(cashRegWrapper);                

            }
            catch (Exception ex)
            {
                // Failures in the connection-string lookup, the repository constructor or Insert
                // all land here; the caller sees only the exception message.
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }
        
        /// <summary>
        /// Same path as the insert action but matched on GET; acSubject comes from the query
        /// string, for example api/cashregister?acSubject=X.
        /// </summary>
        [HttpGet]
        [IncludeInApiExplorer]
        [ResponseType(typeof(CashRegWrapper))]
        [Route("api/cashregister")]
        public async Task<IHttpActionResult> GetAllCashRegister(string acSubject)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                CashRegRepository cashRegRepository = new CashRegRepository(GetSqlConnectionStringFromUser());

                var collection = cashRegRepository.getAllCashRegisterForSubject(acSubject);

                // If the repository returned null, GetType throws a NullReferenceException, which
                // the catch below reports as an error.
                CreateResults(collection, collection.GetType(), ref returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }
        
        /// <summary>
        /// The literal segment vet takes precedence over the {user} template in attribute routing,
        /// so api/cashregister/vet reaches this action rather than GetAllCashRegisterByUser.
        /// </summary>
        [HttpGet]
        [IncludeInApiExplorer]
        [ResponseType(typeof(CashRegWrapper))]
        [Route("api/cashregister/vet")]
        public async Task<IHttpActionResult> GetAllCashRegisterForVet(string acDocType)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                CashRegRepository cashRegRepository = new CashRegRepository(GetSqlConnectionStringFromUser());

                var collection = cashRegRepository.getAllCashRegisterForVet(acDocType);

                CreateResults(collection, collection.GetType(), ref returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        /// <summary>
        /// Second Post overload, told apart by route; CashReg is a complex type, so Web API binds
        /// it from the request body without [FromBody].
        /// </summary>
        [HttpPost]
        [IncludeInApiExplorer]
        [ResponseType(typeof(CashRegWrapper))]
        [Route("api/cashregister/close")]
        public async Task<IHttpActionResult> Post(CashReg cashReg)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                string message = "";
                CashRegRepository cashRegRepository = new CashRegRepository(GetSqlConnectionStringFromUser());

                // Only the boolean from CloseCashReg reaches the caller; message is not copied
                // into the response.
                returnClass.success = cashRegRepository.CloseCashReg(cashReg, out message);

            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        /// <summary>
        /// Matches any single segment after api/cashregister except vet, for example
        /// api/cashregister/anna passes user as anna.
        /// </summary>
        [HttpGet]
        [IncludeInApiExplorer]
        [ResponseType(typeof(CashRegWrapper))]
        [Route("api/cashregister/{user}")]
        public async Task<IHttpActionResult> GetAllCashRegisterByUser(string user)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                CashRegRepository cashRegRepository = new CashRegRepository(GetSqlConnectionStringFromUser());

                var collection = cashRegRepository.getAllCashRegisterForUser(user);

                // Same pattern as the other list actions: the collection's runtime type steers how
                // CreateResults fills returnClass.
                CreateResults(collection, collection.GetType(), ref returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        /// <summary>
        /// The closure segment makes this a two-segment path, so it never collides with the
        /// single-segment {user} route.
        /// </summary>
        [HttpGet]
        [IncludeInApiExplorer]
        [ResponseType(typeof(CashRegWrapper))]
        [Route("api/cashregister/closure/{user}")]
        public async Task<IHttpActionResult> GetAllCashRegisterClosuresByUser(string user)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                CashRegRepository cashRegRepository = new CashRegRepository(GetSqlConnectionStringFromUser());

                var collection = cashRegRepository.getAllCashRegisterClosuresForUser(user);

                CreateResults(collection, collection.GetType(), ref returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        /// <summary>
        /// Returns one report object, hence CreateResult rather than CreateResults.
        /// </summary>
        [HttpGet]
        [IncludeInApiExplorer]
        [ResponseType(typeof(CloseCashRegisterWrapper))]
        [Route("api/cashregister/report/{acKey}")]
        public async Task<IHttpActionResult> GetCloseCashRegisterByAcKey(string acKey)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                CashRegRepository cashRegRepository = new CashRegRepository(GetSqlConnectionStringFromUser());

                CloseCashRegisterWrapper report = cashRegRepository.getCloseCashRegisterByAcKey(acKey);

                // A null report makes GetType throw here, and the catch turns that into an error
                // response.
                CreateResult(report, report.GetType(), ref returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }

        /// <summary>
        /// The extra bysubjects segment keeps this three-segment route apart from report/{acKey},
        /// which matches only one segment after report.
        /// </summary>
        [HttpGet]
        [IncludeInApiExplorer]
        [ResponseType(typeof(CloseCashRegisterWrapper))]
        [Route("api/cashregister/report/bysubjects/{acDoc}")]
        public async Task<IHttpActionResult> GetCloseCashRegisterByAcKeys(string acDoc)
        {
            ReturnClass returnClass = new ReturnClass();
            try
            {
                CashRegRepository cashRegRepository = new CashRegRepository(GetSqlConnectionStringFromUser());

                CloseCashRegisterWrapper report = cashRegRepository.getCloseCashRegisterByAcDoc(acDoc);

                CreateResult(report, report.GetType(), ref returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
            }

            return Ok(returnClass);
        }
        
}
}
