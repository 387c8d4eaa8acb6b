/*
 * Action result that, when executed, builds a 404 response from the request with the message as
 * its body, formatted through the request's content negotiation.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace VetWebApi.Controllers
{
    /// <summary>
    /// 404 whose body carries a message, unlike ApiController.NotFound().
    /// </summary>
    public class NotFoundWithObjectActionResult : IHttpActionResult
    {
        private readonly string message;
        private readonly HttpRequestMessage request;

        public NotFoundWithObjectActionResult(string message, HttpRequestMessage request)
        {
            this.message = message;
            this.request = request;
        }

        /// <summary>
        /// Nothing is awaited; the response is built at once and returned in a completed task.
        /// </summary>
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(request.CreateResponse(HttpStatusCode.NotFound, message));
        }
    }
}
