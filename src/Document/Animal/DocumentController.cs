/*
 * Serves five read-only GET endpoints for document lookup data: a certificate list and the
 * document types for treatments, invoices, issues and the cash register. Each action builds its
 * own DocumentRepository from the caller's connection string, calls one getter, and wraps the
 * returned collection in a ReturnClass through CreateResult from BaseController. Nothing is shared
 * between actions or requests. Every outcome, including an exception, goes back as an HTTP 200
 * response, so clients must read the success flag rather than the status code.
 */
using VetWebApi.Attributes;
using VetWebApi.Repository.Document;
using VetWebApi.Models;
using VetWebApi.Models.Document;
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace VetWebApi.Document.Animal
{
    public class DocumentController : Controllers.BaseController
    {
        /// <summary>
        /// Gets the certificates
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(Certificate))]
        [IncludeInApiExplorer]
        [Route("api/document/certificate")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetCertificate()
        {
            // The envelope is created before the try block so that the catch block can write the
            // error into the same instance it returns.
            var returnClass = new ReturnClass();

            try
            {
                // Each request gets a new repository bound to the connection string derived from
                // the current user, so which database is read depends on who calls.
                var docRepository = new DocumentRepository(GetSqlConnectionStringFromUser());
                var certs = docRepository.GetCertificate();
                // CreateResult receives the runtime type of the repository result alongside the
                // object itself, and it fills returnClass in place through the ref parameter.
                CreateResult(certs, certs.GetType(), ref returnClass, null);
                return Ok(returnClass);
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the client; the stack trace and the exception
                // type are dropped.
                returnClass.error = ex.Message;
                returnClass.success = false;
                return Ok(returnClass);
            }
        }

        /// <summary>
        /// Gets the document types for treatments
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(Certificate))]
        [IncludeInApiExplorer]
        [Route("api/document/type/treatment")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetTreatmentsDocType()
        {
            var returnClass = new ReturnClass();

            try
            {
                var docRepository = new DocumentRepository(GetSqlConnectionStringFromUser());
                // Same flow as the certificate action; only the repository getter differs, and any
                // change to the error handling has to be repeated in all five actions.
                var docTypes = docRepository.GetTreatmentDocType();
                CreateResult(docTypes, docTypes.GetType(), ref returnClass, null);
                return Ok(returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
                return Ok(returnClass);
            }
        }

        /// <summary>
        /// Gets the document types for invoices
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(Certificate))]
        [IncludeInApiExplorer]
        [Route("api/document/type/invoice")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetInvoiceDocType()
        {
            var returnClass = new ReturnClass();

            try
            {
                var docRepository = new DocumentRepository(GetSqlConnectionStringFromUser());
                var docTypes = docRepository.GetInvoiceDocType();
                CreateResult(docTypes, docTypes.GetType(), ref returnClass, null);
                return Ok(returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
                return Ok(returnClass);
            }
        }

        /// <summary>
        /// Gets the document types for issues
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(Certificate))]
        [IncludeInApiExplorer]
        [Route("api/document/type/issue")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetIssueDocType()
        {
            var returnClass = new ReturnClass();

            try
            {
                var docRepository = new DocumentRepository(GetSqlConnectionStringFromUser());
                var docTypes = docRepository.GetIssueDocType();
                CreateResult(docTypes, docTypes.GetType(), ref returnClass, null);
                return Ok(returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
                return Ok(returnClass);
            }
        }

        /// <summary>
        /// Gets the document types for cashregister
        /// </summary>
        [HttpGet]
        [ResponseType(typeof(Certificate))]
        [IncludeInApiExplorer]
        [Route("api/document/type/cashreg")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetCashRegDocType()
        {
            var returnClass = new ReturnClass();

            try
            {
                var docRepository = new DocumentRepository(GetSqlConnectionStringFromUser());
                var docTypes = docRepository.GetCashRegDocType();
                CreateResult(docTypes, docTypes.GetType(), ref returnClass, null);
                return Ok(returnClass);
            }
            catch (Exception ex)
            {
                returnClass.error = ex.Message;
                returnClass.success = false;
                return Ok(returnClass);
            }
        }
    }
}
