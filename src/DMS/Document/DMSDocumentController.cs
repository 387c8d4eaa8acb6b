/*
 * Creates a DMS document from a JSON request body by passing configured service credentials and
 * the request to DMSDocumentRepository.CreateNewDocument, then wraps the outcome in a ReturnClass
 * returned with Ok.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Controllers;
using VetWebApi.Models;
using VetWebApi.Models.DMS.Document;
using VetWebApi.Models.DMS.WFAuth;
using VetWebApi.Repository.DMS.Document;

namespace VetWebApi.DMS.Document
{
    public class DMSDocumentController : BaseController
    {
        // POST api/dms/document
        [HttpPost]
        [ResponseType(typeof(Certificate))]
        [IncludeInApiExplorer]
        [Route("api/dms/document")]
        public async Task<IHttpActionResult> GetCertificate([FromBody] CreateDocumentRequest cdr)
        {
            var rc = new ReturnClass();
            try
            {
                var authenticationData = new WFApiData()
                {
                    Domain = ConfigurationManager.AppSettings["WFDomain"],
                    Username = ConfigurationManager.AppSettings["WFUsername"],
                    PlainPassword = ConfigurationManager.AppSettings["WFPassword"],
                };
                // As in the attachment endpoint, Password just repeats the plain configured value.
                authenticationData.Password = authenticationData.PlainPassword;
                authenticationData.isPawWeb = false;

                var repository = new DMSDocumentRepository(this.GetSqlConnectionStringFromUser());
                // Exceptions from CreateNewDocument are handed to CreateResult as the result
                // object itself, while the outer catch handles errors from reading settings,
                // building the repository, or CreateResult itself.
                try
                {
                    CreateDocumentResponse cdResponse = await repository.CreateNewDocument(authenticationData, cdr);
                    this.CreateResult(cdResponse, cdResponse.GetType(), ref rc);
                }
                catch(Exception ex)
                {
                    this.CreateResult(ex, ex.GetType(), ref rc);
                }
            }
            catch (Exception ex)
            {
                rc.error = ex.Message;
                rc.success = false;
            }

            return this.Ok(rc);
        }
    }
}
