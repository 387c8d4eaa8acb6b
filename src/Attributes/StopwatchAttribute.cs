/*
 * Starts a stopwatch before the action, keeps it in the request's property bag, then stops it
 * after the action and traces the controller, action and elapsed milliseconds.
 */
using System.Diagnostics;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace VetWebApi.Attributes
{
    /// <summary>
    /// Times the action it marks and writes the elapsed milliseconds to the trace.
    /// </summary>
    public class StopwatchAttribute : ActionFilterAttribute
    {
        private const string StopwatchKey = "StopwatchFilter.Value";

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Stored per request rather than in a field, because one attribute instance serves
            // concurrent requests.
            actionContext.Request.Properties[StopwatchKey] = Stopwatch.StartNew();
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            object value;
            // Tracing is skipped when no stopwatch was stored for this request.
            if (actionExecutedContext.Request.Properties.TryGetValue(StopwatchKey, out value))
            {
                var stopwatch = (Stopwatch)value;
                stopwatch.Stop();
                var action = actionExecutedContext.ActionContext.ActionDescriptor;
                Trace.WriteLine(string.Format("Stopwatch {0}.{1}: {2} ms", action.ControllerDescriptor.ControllerName, action.ActionName, stopwatch.ElapsedMilliseconds));
            }
        }
    }
}
