/*
 * Uploads a file as a new attachment to the web API whose base URL comes from the WFApiUrl app
 * setting, and returns the parsed response.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VetWebApi.Helpers;
using VetWebApi.Models.DMS;
using VetWebApi.Models.DMS.Attachment;
using VetWebApi.Models.DMS.WFAuth;
namespace VetWebApi.Repository.DMS.Attachment
{
    public class DMSAttachmentRepository : BaseRepository
    {
        public DMSAttachmentRepository(string sqlConnectionString)
            : base(sqlConnectionString)
        {
            setApiUrl(ConfigurationManager.AppSettings["WFApiUrl"]);
        }

        public async Task<CreateAttachmentResponse> CreateNewAttachment(WFApiData auth, CreateAttachmentRequest data, byte[] file)
        {
            SetAuthentication(auth);
            // Authentication is applied to the shared client first. The raw bytes are then posted
            // to the base URL, then Domain, then attachmentCreateNew, followed by whatever
            // PropertyHelper builds from data.
            HttpResponseMessage response = await _client.PostAsync(_paasApiUrl + @"/" + auth.Domain + "/attachmentCreateNew" + PropertyHelper.GenerateProperties(data), new ByteArrayContent(file));

            // A non-success status yields null rather than an exception, so callers must check for
            // null.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<CreateAttachmentResponse>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
