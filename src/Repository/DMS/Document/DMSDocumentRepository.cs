/*
 * Creates a document through the web API configured by WFApiUrl and returns the parsed response,
 * turning API errors into exceptions.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VetWebApi.Helpers;
using VetWebApi.Models;
using VetWebApi.Models.DMS;
using VetWebApi.Models.DMS.Document;
using VetWebApi.Models.DMS.WFAuth;
namespace VetWebApi.Repository.DMS.Document
{
    public class DMSDocumentRepository : BaseRepository
    {
        public DMSDocumentRepository(string sqlConnectionString)
            : base(sqlConnectionString)
        {
            setApiUrl(ConfigurationManager.AppSettings["WFApiUrl"]);
        }

        public async Task<CreateDocumentResponse> CreateNewDocument(WFApiData auth, CreateDocumentRequest data)
        {
            SetAuthentication(auth);
            // Posts with no body, so the request details travel only in the URL built from Domain
            // and the properties of data.
            HttpResponseMessage respons = await _client.PostAsync(_paasApiUrl + @"/" + auth.Domain + "/process/documentCreateNew/wait" + PropertyHelper.GenerateProperties(data), null);//documentCreateNew
            // The body is parsed as the error shape first, and an empty body gives null, so the
            // message falls back to the reason phrase. HttpClient buffers the content by default,
            // which lets it be read a second time below.
            PAASErrorResponse err = JsonConvert.DeserializeObject<PAASErrorResponse>(await respons.Content.ReadAsStringAsync());
            if (!respons.IsSuccessStatusCode || err?.error != null)
            {
                throw new Exception(err?.error ?? respons.ReasonPhrase);
            }
            else
            {
                return JsonConvert.DeserializeObject<CreateDocumentResponse>(await respons.Content.ReadAsStringAsync());
            }
        }
    }
}
