/*
 * Adds two response headers after each decorated action. server_version comes from the executing
 * assembly's AssemblyMetadata entry keyed "version", and server_version_name comes from the
 * assembly's own version number.
 */
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Web.Http.Filters;

namespace VetWebApi.Attributes
{
    using System;
    using System.Security.Cryptography;
    using System.Web;
    using System.Web.Http.Controllers;

    public class VersionAttribute : ActionFilterAttribute
    {

        private const string AttributeKey = "VersionFilter.Value";

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            base.OnActionExecuted(actionExecutedContext);
            // The metadata is read again by reflection on every executed action.
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var metadata = assembly
                .GetCustomAttributes(typeof(AssemblyMetadataAttribute), true)
                .OfType<AssemblyMetadataAttribute>()
                .ToDictionary(a => a.Key, a => a.Value);
            
            // The indexer throws KeyNotFoundException when no metadata entry has the key
            // "version", and ToDictionary above throws on duplicate keys.
            string version = metadata["version"];
            // No response yet when the action threw; the exception logger and handler take over.
            actionExecutedContext.Response?.Headers.Add("server_version", version);
            actionExecutedContext.Response?.Headers.Add("server_version_name", assembly.GetName().Version.ToString());
        }
        
    }
}
