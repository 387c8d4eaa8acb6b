using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VetWebApi.Tests
{
    /// <summary>
    /// The started site, called as the mobile app calls it.
    /// </summary>
    public static class Site
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("VET_SITE") ?? "http://127.0.0.1:8080/";
        // No cookies: each request gets its own ASP.NET session, so none waits on another's session lock.
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.None, UseCookies = false }) { BaseAddress = new Uri(Url) };

        public static HttpResponseMessage Send(HttpMethod method, string path, string user = null, string password = null, string databaseId = null, string json = null, Action<HttpRequestMessage> extra = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (user != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            }
            if (databaseId != null) { request.Headers.Add("database-id", databaseId); }
            if (json != null) { request.Content = new StringContent(json, Encoding.UTF8, "application/json"); }
            extra?.Invoke(request);
            return client.SendAsync(request).Result;
        }

        /// <summary>
        /// Sends as the vet (Basic login), with a JSON body given as text or as an object to serialize, and answers the JSON.
        /// </summary>
        public static JToken Vet(HttpMethod method, string path, object body = null)
        {
            return Json(Send(method, path, Db.User, Db.Password, json: body as string ?? (body == null ? null : JsonConvert.SerializeObject(body))));
        }

        public static HttpResponseMessage Get(string path, string user = null, string password = null, string databaseId = null)
        {
            return Send(HttpMethod.Get, path, user, password, databaseId);
        }

        public static JToken Json(HttpResponseMessage response)
        {
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }
}
