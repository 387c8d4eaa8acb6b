/*
 * Replaces the Web API explorer so that an action is described only when it or its controller
 * carries IncludeInApiExplorer and the base explorer's own route checks also accept it.
 */
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Web.Http.Routing;

namespace VetWebApi.Attributes
{
    /// <summary>
    /// Describes only the actions (or controllers) marked with [IncludeInApiExplorer].
    /// </summary>
    public class OptInApiExplorer : ApiExplorer
    {
        public OptInApiExplorer(HttpConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// The attribute test runs first, so unmarked actions never reach the base route matching;
        /// marking the controller is enough for any of its actions.
        /// </summary>
        public override bool ShouldExploreAction(string actionVariableValue, HttpActionDescriptor actionDescriptor, IHttpRoute route)
        {
            return (actionDescriptor.GetCustomAttributes<IncludeInApiExplorerAttribute>().Any()
                || actionDescriptor.ControllerDescriptor.GetCustomAttributes<IncludeInApiExplorerAttribute>().Any())
                && base.ShouldExploreAction(actionVariableValue, actionDescriptor, route);
        }
    }
}
