/*
 * Holds one API call's request and response details for logging. CreateApiLogEntryWithRequestData
 * fills only the request-side fields, taking them from the Web API message and the hosting ASP.NET
 * context, and leaves the response fields and RequestRouteData null. Headers are stored as
 * indented JSON by SerializeHeaders.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http.Routing;
using Newtonsoft.Json;

namespace VetWebApi.Logging
{
    public class ApiLogEntry
    {
        public long ApiLogEntryId { get; set; }
        public string Application { get; set; }
        public string User { get; set; }
        public string Machine { get; set; }

        public string RequestIpAddress { get; set; }
        public string RequestContentType { get; set; }
        public string RequestContentBody { get; set; }
        public string RequestUri { get; set; }
        public string RequestMethod { get; set; }
        public string RequestRouteTemplate { get; set; }
        public string RequestRouteData { get; set; }
        public string RequestHeaders { get; set; }
        public DateTime? RequestTimestamp { get; set; }

        public string ResponseContentType { get; set; }
        public string ResponseContentBody { get; set; }
        public int? ResponseStatusCode { get; set; }
        public string ResponseHeaders { get; set; }
        public DateTime? ResponseTimestamp { get; set; }

        public static async Task<ApiLogEntry> CreateApiLogEntryWithRequestData(HttpRequestMessage request)
        {
            // The Properties indexer throws KeyNotFoundException when no MS_HttpContext entry is
            // present, and the following lines assume a non-null context, user and route.
            var context = (System.Web.HttpContextBase)request.Properties["MS_HttpContext"];
            var routeData = request.GetRouteData();

            var apiLogEntry = new ApiLogEntry
            {
                Application = "VetWebApi",
                User = context.User.Identity.Name,
                Machine = Environment.MachineName,
                RequestContentType = context.Request.ContentType,
                RequestUri = request.RequestUri.ToString(),
                RequestMethod = request.Method.Method,
                RequestRouteTemplate = routeData.Route.RouteTemplate,
                RequestIpAddress = context.Request.UserHostAddress,
                RequestHeaders = SerializeHeaders(request.Headers),
                RequestTimestamp = DateTime.Now
            };

            // The whole body is read as text, so any upload is logged in full as a string.
            var data = await request.Content.ReadAsStringAsync();
            apiLogEntry.RequestContentBody = data;

            return apiLogEntry;
        }

        private static string SerializeRouteData(IHttpRouteData routeData)
        {
            return JsonConvert.SerializeObject(routeData, Formatting.Indented);
        }

        private static string SerializeHeaders(System.Net.Http.Headers.HttpHeaders headers)
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            foreach (var x in headers.ToList())
            {
                // Headers whose value collection is null are left out.
                if (x.Value != null)
                {
                    // Authorization values are replaced by "***" so credentials are not written to
                    // the log; the name match ignores case.
                    if (string.Equals(x.Key, "Authorization", StringComparison.OrdinalIgnoreCase))
                    {
                        d.Add(x.Key, "***");
                        continue;
                    }

                    // Several values of one header are joined by single spaces, e.g. Accept with
                    // two values becomes "text/html application/json".
                    var t = string.Empty;
                    foreach (var v in x.Value)
                        t += v + " ";

                    t = t.TrimEnd(" ".ToCharArray());
                    d.Add(x.Key, t);
                }
            }

            return JsonConvert.SerializeObject(d, Formatting.Indented);
        }
    }
}
