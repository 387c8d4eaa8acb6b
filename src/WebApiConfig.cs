/*
 * Sets up Web API with attribute routes, a default api/{controller}/{id} route and compact JSON
 * that omits null properties and applies an added converter. It also installs an opt-in API
 * explorer, tracing, global filters, a request/response logging handler and Elmah exception
 * logging.
 */
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.ExceptionHandling;
using Newtonsoft.Json;
using Elmah.Contrib.WebApi;
using VetWebApi.Attributes;

namespace VetWebApi
{
    public static class WebApiConfig
    {
        public static string UrlPrefix { get { return "api"; } }
        /// <summary>
        /// The app-relative form is the prefix Global.asax tests to turn on session state.
        /// </summary>
        public static string UrlPrefixRelative { get { return "~/api"; } }

        public static void Register(HttpConfiguration config)
        {
            // Web API configuration and services

            // Web API routes
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            config.Formatters.JsonFormatter.SerializerSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore, Formatting = Newtonsoft.Json.Formatting.None };
            // The converter is added after the settings object is replaced, because one added
            // earlier would be lost along with the old settings.
            config.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new TrimmingConverter());
            config.Services.Replace(typeof(IApiExplorer), new OptInApiExplorer(config));

            config.EnableSystemDiagnosticsTracing();

            config.Filters.Add(new ValidateModelAttribute());
            config.Filters.Add(new IdentityBasicAuthenticationAttribute());
            config.Filters.Add(new VersionAttribute());
            // A global AuthorizeAttribute requires an authenticated principal on every action. Web
            // API runs authentication filters before authorization filters, whatever order they
            // are added in.
            config.Filters.Add(new AuthorizeAttribute());
            config.MessageHandlers.Add(new Helpers.LogRequestAndResponseHandler());
            config.Services.Add(typeof(IExceptionLogger), new ElmahExceptionLogger());
        }
    }
}
