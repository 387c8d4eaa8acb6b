/*
 * Accepts a multipart upload and hands each file in it to DMSAttachmentRepository, along with
 * service credentials read from the WFDomain, WFUsername and WFPassword app settings. The body is
 * buffered part by part. Each part with a file name has its bytes sent to CreateNewAttachment
 * together with the query-string request, and the response goes to CreateResult. Any exception
 * ends up in the shared ReturnClass, which is returned through Ok in every case.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Attributes;
using VetWebApi.Controllers;
using VetWebApi.Models;
using VetWebApi.Models.DMS.Attachment;
using VetWebApi.Models.DMS.WFAuth;
using VetWebApi.Repository.DMS.Attachment;

namespace VetWebApi.DMS.Attachment
{
    public class DMSAttachmentController : BaseController
    {
        [HttpPost]
        [ResponseType(typeof(Certificate))]
        [IncludeInApiExplorer]
        [Route("api/dms/attachment")]
        public async Task<IHttpActionResult> CreateAttachment([FromUri] CreateAttachmentRequest car)
        {
            var rc = new ReturnClass();
            try
            {
                var auth = new WFApiData()
                {
                    Domain = ConfigurationManager.AppSettings["WFDomain"],
                    Username = ConfigurationManager.AppSettings["WFUsername"],
                    PlainPassword = ConfigurationManager.AppSettings["WFPassword"]
                };
                // The repository receives the configured password unchanged in both PlainPassword
                // and Password.
                auth.Password = auth.PlainPassword;
                auth.isPawWeb = false;

                // The HttpResponseException thrown for a non-multipart body is caught by the catch
                // below, so the client still gets 200 OK with success false and the exception
                // message in error.
                if (!Request.Content.IsMimeMultipartContent())
                {
                    throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
                }
                // MultipartMemoryStreamProvider holds every part fully in memory before any file
                // is processed.
                var provider = new MultipartMemoryStreamProvider();
                await Request.Content.ReadAsMultipartAsync(provider);

                foreach (var content in provider.Contents)
                {
                    var fileName = content.Headers.ContentDisposition?.FileName?.Trim(new char[] { '"' }); // name of the file
                    if (string.IsNullOrEmpty(fileName)) continue; // an ordinary form field, not a file
                    var fileBytes = await content.ReadAsByteArrayAsync(); // bytes of the file

                    // A new repository is built for each file, and all files share the same car
                    // values taken from the query string.
                    var repository = new DMSAttachmentRepository(this.GetSqlConnectionStringFromUser());
                    CreateAttachmentResponse attachmentResponse = await repository.CreateNewAttachment(auth, car, fileBytes);
                    this.CreateResult(attachmentResponse, attachmentResponse.GetType(), ref rc);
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
