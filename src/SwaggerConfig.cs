/*
 * Turns on Swagger document generation and its UI for the Web API configuration. The API is titled
 * with the assembly version plus a 'version' metadata value, XML doc comments are read from the
 * bin folder, and an embedded script is injected into the UI.
 */
using Swashbuckle.Application;
using System;
using System.Linq;
using System.Reflection;
using System.Web.Http;

namespace VetWebApi
{
    public class SwaggerConfig
    {
        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c =>
                    {
                        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                        // Throws if no AssemblyMetadata attribute has the key 'version', or if two
                        // attributes share a key.
                        var nonInformationalVersion = assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), true)
                            .OfType<AssemblyMetadataAttribute>()
                            .ToDictionary(a => a.Key, a => a.Value)["version"];

                        string apiVersion = "v" + assembly.GetName().Version.ToString() + "(" + nonInformationalVersion + ")";

                        c.SingleApiVersion(apiVersion, "Private VetWebApi server")
                       .Description("Pantheon Vet web server for mobile application")
                       .TermsOfService("Terms of service")
                       .Contact(cc => cc
                           .Name("Telbevia, d.d.")
                           .Url("http://telbevia.eu")
                           .Email("info@telbevia.eu"));

                        string xmlpth = string.Format(@"{0}\bin\XmlDocument.XML", AppDomain.CurrentDomain.BaseDirectory);
                        c.IncludeXmlComments(xmlpth);
                        c.UseFullTypeNameInSchemaIds();
                    })

                .EnableSwaggerUi(c =>
                    {
                        // The resource name must match the embedded script's manifest resource
                        // name exactly.
                        c.InjectJavaScript(thisAssembly, "VetWebApi.Custom.database-id-header.js");
                    });
        }
    }
}
