/*
 * Passes each request down the pipeline, then traces the response's description and, for success
 * status codes, its full body as text, before returning the response unchanged.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace VetWebApi.Helpers
{
    public class LogRequestAndResponseHandler : DelegatingHandler
    {

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                    CancellationToken cancellationToken)
        {
            HttpResponseMessage result = await base.SendAsync(request, cancellationToken);

            if (result != null)
            {
                Trace.WriteLine("Result intercept " + result.ToString());
            }

            if (result.IsSuccessStatusCode)
            {
                // ReadAsStringAsync buffers the content, so it can still be sent to the client
                // afterwards.
                Trace.WriteLine("Result intercept " + await result.Content.ReadAsStringAsync());
            }

            return result;
        }

    }
}
