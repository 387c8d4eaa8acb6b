/*
 * Boots the Web API application: it registers areas, Web API routes and filters, Swagger, and MVC
 * filters and routes, then puts gzip and deflate response compression at the head of the Web API
 * handler chain. Session state is switched on after authorization for each request whose
 * app-relative path starts with the API prefix.
 */
using System.Web.Http;
using System.Web.Routing;
using System.Net.Http.Extensions.Compression.Core.Compressors;
using System.Net.Http.Extensions.Compression.Core.Interfaces;
using Microsoft.AspNet.WebApi.Extensions.Compression.Server;
using System.Web.Mvc;
using System.Web;
using System.Web.SessionState;

namespace VetWebApi
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();

            GlobalConfiguration.Configure(WebApiConfig.Register);
            SwaggerConfig.Register();
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);

            ICompressor[] compressors = new ICompressor[] { new GZipCompressor(), new DeflateCompressor() };
            // Index 0 makes compression the outermost handler, ahead of those added in
            // WebApiConfig.Register, so it compresses responses after they have passed back
            // through those handlers.
            GlobalConfiguration.Configuration.MessageHandlers.Insert(0, new ServerCompressionHandler(compressors));
        }

        protected void Application_PostAuthorizeRequest()
        {
            if (IsWebApiRequest())
            {
                HttpContext.Current.SetSessionStateBehavior(SessionStateBehavior.Required);
            }
        }

        private bool IsWebApiRequest()
        {
            return HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath
                .StartsWith(WebApiConfig.UrlPrefixRelative);
        }
    }
}
