// Stand-in for the classic Swashbuckle package for Web API 2 (Swashbuckle / Swashbuckle.Core 5.x, not served here):
// the members SwaggerConfig calls. EnableSwagger serves the Swagger 2.0 document built from the site's IApiExplorer at
// swagger/docs/{apiVersion}; EnableSwaggerUi serves the swagger-ui-dist files (npm) found in the folder named by the
// environment variable SWAGGER_UI_DIST at swagger/ui/{*assetPath}, pointed at that document, with the injected scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Web.Http.Routing;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
        {
            var config = new SwaggerDocsConfig();
            configure?.Invoke(config);
            httpConfig.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, new { apiVersion = ".+" }, new SwaggerDocsHandler(httpConfig, config));
            return new SwaggerEnabledConfiguration(httpConfig, config);
        }
    }

    public class SwaggerDocsConfig
    {
        internal InfoBuilder Info;
        internal readonly List<string> XmlCommentsPaths = new List<string>();
        internal bool FullTypeNameSchemaIds;

        public InfoBuilder SingleApiVersion(string version, string title)
        {
            return Info = new InfoBuilder(version, title);
        }

        public void IncludeXmlComments(string filePath) { XmlCommentsPaths.Add(filePath); }

        public void UseFullTypeNameInSchemaIds() { FullTypeNameSchemaIds = true; }
    }

    public class InfoBuilder
    {
        internal readonly string Version;
        internal readonly JObject Json;

        public InfoBuilder(string version, string title)
        {
            Version = version;
            Json = new JObject { ["version"] = version, ["title"] = title };
        }

        public InfoBuilder Description(string description) { Json["description"] = description; return this; }

        public InfoBuilder TermsOfService(string termsOfService) { Json["termsOfService"] = termsOfService; return this; }

        public InfoBuilder Contact(Action<ContactBuilder> contact)
        {
            var builder = new ContactBuilder();
            contact(builder);
            Json["contact"] = builder.Json;
            return this;
        }
    }

    public class ContactBuilder
    {
        internal readonly JObject Json = new JObject();

        public ContactBuilder Name(string name) { Json["name"] = name; return this; }

        public ContactBuilder Url(string url) { Json["url"] = url; return this; }

        public ContactBuilder Email(string email) { Json["email"] = email; return this; }
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration httpConfig;
        private readonly SwaggerDocsConfig docs;

        public SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docs)
        {
            this.httpConfig = httpConfig;
            this.docs = docs;
        }

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure = null)
        {
            var config = new SwaggerUiConfig();
            configure?.Invoke(config);
            // Only the asset route is mapped in this stub, unlike Swashbuckle, which also maps a
            // bare swagger route that redirects to swagger/ui/index.
            httpConfig.Routes.MapHttpRoute("swagger_ui", "swagger/ui/{*assetPath}", null, new { assetPath = ".+" }, new SwaggerUiHandler(config, docs));
        }
    }

    public class SwaggerUiConfig
    {
        internal readonly Dictionary<string, Assembly> Scripts = new Dictionary<string, Assembly>();

        public void InjectJavaScript(Assembly resourceAssembly, string resourceName) { Scripts[resourceName] = resourceAssembly; }
    }

    /// <summary>GET swagger/docs/{apiVersion}: the Swagger 2.0 document of the described actions.</summary>
    internal class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration httpConfig;
        private readonly SwaggerDocsConfig config;
        private readonly Lazy<XmlComments> comments;

        public SwaggerDocsHandler(HttpConfiguration httpConfig, SwaggerDocsConfig config)
        {
            this.httpConfig = httpConfig;
            this.config = config;
            comments = new Lazy<XmlComments>(() => new XmlComments(config.XmlCommentsPaths));
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var version = (string)request.GetRouteData().Values["apiVersion"];
            if (config.Info == null || version != config.Info.Version)
            {
                return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.NotFound, "Unknown API version"));
            }
            var document = Document(request);
            return Task.FromResult(new HttpResponseMessage { Content = new StringContent(document.ToString(Formatting.Indented), Encoding.UTF8, "application/json") });
        }

        private JObject Document(HttpRequestMessage request)
        {
            var schemas = new Schemas(config.FullTypeNameSchemaIds, comments.Value);
            var paths = new JObject();
            foreach (var api in httpConfig.Services.GetApiExplorer().ApiDescriptions.OrderBy(a => a.RelativePath))
            {
                var path = "/" + api.RelativePath.Split('?')[0];
                var operations = (JObject)(paths[path] ?? (paths[path] = new JObject()));
                // When two actions share a path and HTTP method, the later one in this order
                // overwrites the earlier here, unlike Swashbuckle, which throws a
                // NotSupportedException unless ResolveConflictingActions is configured.
                operations[api.HttpMethod.Method.ToLowerInvariant()] = Operation(api, schemas);
            }
            // The document gets no basePath in this stub, unlike Swashbuckle, which sets it from
            // the application's virtual path, so a site under a virtual directory lists its paths
            // without that prefix.
            var document = new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = config.Info.Json,
                ["host"] = request.RequestUri.Authority,
                ["schemes"] = new JArray(request.RequestUri.Scheme),
                ["paths"] = paths,
                ["definitions"] = schemas.Definitions,
            };
            foreach (var empty in document.Descendants().OfType<JProperty>().Where(x => x.Value is JValue && ((JValue)x.Value).Value == null).ToList()) { empty.Remove(); }
            return document;
        }

        private JObject Operation(ApiDescription api, Schemas schemas)
        {
            var controller = api.ActionDescriptor.ControllerDescriptor.ControllerName;
            var method = (api.ActionDescriptor as ReflectedHttpActionDescriptor)?.MethodInfo;
            var member = method == null ? null : comments.Value.Member(XmlComments.MethodName(method));
            var operation = new JObject
            {
                ["tags"] = new JArray(controller),
                ["summary"] = XmlComments.Text(member?.Element("summary")),
                ["description"] = XmlComments.Text(member?.Element("remarks")),
                ["operationId"] = controller + "_" + api.ActionDescriptor.ActionName,
                ["consumes"] = new JArray(api.SupportedRequestBodyFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct()),
                ["produces"] = new JArray(api.SupportedResponseFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct()),
            };
            var parameters = new JArray();
            foreach (var p in api.ParameterDescriptions.Where(p => p.ParameterDescriptor != null))
            {
                var type = p.ParameterDescriptor.ParameterType;
                var description = XmlComments.Text(member?.Elements("param").FirstOrDefault(e => (string)e.Attribute("name") == p.Name));
                if (p.Source == ApiParameterSource.FromBody)
                {
                    parameters.Add(new JObject { ["name"] = p.Name, ["in"] = "body", ["description"] = description, ["required"] = true, ["schema"] = schemas.For(type) });
                }
                else if (Schemas.IsSimple(type))
                {
                    var inPath = api.RelativePath.Split('?')[0].Contains("{" + p.Name + "}");
                    parameters.Add(Simple(p.Name, inPath ? "path" : "query", description, inPath || !p.ParameterDescriptor.IsOptional, type, schemas));
                }
                else
                {
                    // A complex [FromUri] type is bound from query values named as its properties.
                    foreach (var property in schemas.Properties(type))
                    {
                        parameters.Add(Simple(property.PropertyName, "query", schemas.PropertySummary(property), false, property.PropertyType, schemas));
                    }
                }
            }
            operation["parameters"] = parameters;
            var response = api.ResponseDescription.ResponseType ?? api.ResponseDescription.DeclaredType;
            if (response == null || response == typeof(void))
            {
                operation["responses"] = new JObject { ["204"] = new JObject { ["description"] = "No Content" } };
            }
            else
            {
                var ok = new JObject { ["description"] = "OK" };
                if (!typeof(IHttpActionResult).IsAssignableFrom(response) && response != typeof(HttpResponseMessage))
                {
                    ok["schema"] = schemas.For(response);
                }
                operation["responses"] = new JObject { ["200"] = ok };
            }
            return operation;
        }

        private static JObject Simple(string name, string location, string description, bool required, Type type, Schemas schemas)
        {
            var parameter = new JObject { ["name"] = name, ["in"] = location, ["description"] = description, ["required"] = required };
            foreach (var x in schemas.For(type)) { parameter[x.Key] = x.Value; }
            if ((string)parameter["type"] == "array") { parameter["collectionFormat"] = "multi"; }
            return parameter;
        }
    }

    /// <summary>Schemas of the types in the document; complex types go to definitions under their (full) type name.</summary>
    internal class Schemas
    {
        private static readonly Dictionary<Type, string[]> Primitives = new Dictionary<Type, string[]>
        {
            [typeof(short)] = new[] { "integer", "int32" }, [typeof(ushort)] = new[] { "integer", "int32" },
            [typeof(int)] = new[] { "integer", "int32" }, [typeof(uint)] = new[] { "integer", "int32" },
            [typeof(long)] = new[] { "integer", "int64" }, [typeof(ulong)] = new[] { "integer", "int64" },
            [typeof(byte)] = new[] { "integer", "int32" }, [typeof(sbyte)] = new[] { "integer", "int32" },
            [typeof(float)] = new[] { "number", "float" }, [typeof(double)] = new[] { "number", "double" },
            [typeof(decimal)] = new[] { "number", "double" }, [typeof(bool)] = new[] { "boolean", null },
            [typeof(string)] = new[] { "string", null }, [typeof(char)] = new[] { "string", null },
            [typeof(DateTime)] = new[] { "string", "date-time" }, [typeof(DateTimeOffset)] = new[] { "string", "date-time" },
            [typeof(Guid)] = new[] { "string", "uuid" }, [typeof(TimeSpan)] = new[] { "string", null },
            [typeof(byte[])] = new[] { "string", "byte" }, [typeof(Uri)] = new[] { "string", "uri" },
        };

        private readonly bool fullNames;
        private readonly XmlComments comments;
        private readonly DefaultContractResolver resolver = new DefaultContractResolver();
        public readonly JObject Definitions = new JObject();

        public Schemas(bool fullNames, XmlComments comments)
        {
            this.fullNames = fullNames;
            this.comments = comments;
        }

        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return Primitives.ContainsKey(type) || type.IsEnum;
        }

        public JObject For(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            string[] primitive;
            if (Primitives.TryGetValue(type, out primitive))
            {
                var schema = new JObject { ["type"] = primitive[0] };
                if (primitive[1] != null) { schema["format"] = primitive[1]; }
                return schema;
            }
            if (type.IsEnum)
            {
                return new JObject { ["type"] = "integer", ["format"] = "int32", ["enum"] = new JArray(Enum.GetValues(type).Cast<object>().Select(v => Convert.ToInt64(v))) };
            }
            var contract = resolver.ResolveContract(type);
            var dictionary = contract as JsonDictionaryContract;
            if (dictionary != null)
            {
                return new JObject { ["type"] = "object", ["additionalProperties"] = For(dictionary.DictionaryValueType ?? typeof(object)) };
            }
            var array = contract as JsonArrayContract;
            if (array != null)
            {
                return new JObject { ["type"] = "array", ["items"] = For(array.CollectionItemType ?? typeof(object)) };
            }
            var objectContract = contract as JsonObjectContract;
            if (objectContract == null || type == typeof(object))
            {
                return new JObject { ["type"] = "object" };
            }
            var id = Id(type);
            // Two types with the same id share the first one's definition here, and the second
            // type's properties never appear, unlike Swashbuckle, which throws on conflicting
            // schema ids and points to UseFullTypeNameInSchemaIds.
            if (Definitions[id] == null)
            {
                var definition = new JObject { ["type"] = "object" };
                Definitions[id] = definition;
                var summary = comments.Summary("T:" + XmlComments.TypeName(type, false));
                if (summary != null) { definition["description"] = summary; }
                // No required list is written for a definition here, unlike Swashbuckle, which
                // marks properties carrying the Required attribute as required.
                var properties = new JObject();
                foreach (var property in Properties(type))
                {
                    var schema = For(property.PropertyType);
                    var description = PropertySummary(property);
                    if (description != null && schema["$ref"] == null) { schema["description"] = description; }
                    properties[property.PropertyName] = schema;
                }
                definition["properties"] = properties;
            }
            return new JObject { ["$ref"] = "#/definitions/" + id };
        }

        public IEnumerable<JsonProperty> Properties(Type type)
        {
            var contract = resolver.ResolveContract(type) as JsonObjectContract;
            return contract == null ? Enumerable.Empty<JsonProperty>() : contract.Properties.Where(p => !p.Ignored && p.Readable);
        }

        public string PropertySummary(JsonProperty property)
        {
            return property.DeclaringType == null ? null : comments.Summary("P:" + XmlComments.TypeName(property.DeclaringType, false) + "." + property.UnderlyingName);
        }

        private string Id(Type type)
        {
            var name = fullNames ? (type.FullName ?? type.Name).Replace("+", ".") : type.Name;
            if (!type.IsGenericType) { return name; }
            var arguments = type.GetGenericArguments().Select(Id);
            return Regex.Replace(fullNames ? type.Namespace + "." + type.Name.Replace("+", ".") : type.Name, "`\\d+$", "") + "[" + string.Join(",", arguments) + "]";
        }
    }

    /// <summary>The members of the XML documentation files, by their documentation ids ("M:Ns.Type.Method(Ns.Arg)").</summary>
    internal class XmlComments
    {
        private readonly Dictionary<string, XElement> members = new Dictionary<string, XElement>();

        public XmlComments(IEnumerable<string> paths)
        {
            foreach (var member in paths.SelectMany(p => XDocument.Load(p).Descendants("member")))
            {
                members[(string)member.Attribute("name")] = member;
            }
        }

        public XElement Member(string name)
        {
            XElement member;
            return members.TryGetValue(name, out member) ? member : null;
        }

        public string Summary(string name) { return Text(Member(name)?.Element("summary")); }

        public static string Text(XElement element)
        {
            if (element == null) { return null; }
            var text = Regex.Replace(element.Value, @"\s+", " ").Trim();
            return text.Length == 0 ? null : text;
        }

        public static string MethodName(MethodInfo method)
        {
            var parameters = method.GetParameters().Select(p => TypeName(p.ParameterType, true)).ToArray();
            return "M:" + TypeName(method.DeclaringType, false) + "." + method.Name + (parameters.Length == 0 ? "" : "(" + string.Join(",", parameters) + ")");
        }

        public static string TypeName(Type type, bool argument)
        {
            if (type.IsByRef) { return TypeName(type.GetElementType(), argument) + "@"; }
            if (type.IsArray) { return TypeName(type.GetElementType(), argument) + "[]"; }
            var name = type.IsNested ? TypeName(type.DeclaringType, argument) + "." + type.Name : type.Namespace + "." + type.Name;
            if (argument && type.IsGenericType)
            {
                name = Regex.Replace(name, "`\\d+$", "") + "{" + string.Join(",", type.GetGenericArguments().Select(a => TypeName(a, true))) + "}";
            }
            return name;
        }
    }

    /// <summary>GET swagger/ui/{*assetPath}: swagger-ui-dist's page and files, its initializer pointed at the document,
    /// and the injected scripts under ext/{resourceName}.</summary>
    internal class SwaggerUiHandler : HttpMessageHandler
    {
        private static readonly Dictionary<string, string> MediaTypes = new Dictionary<string, string>
        {
            [".html"] = "text/html", [".js"] = "application/javascript", [".css"] = "text/css",
            [".png"] = "image/png", [".map"] = "application/json",
        };

        private readonly SwaggerUiConfig config;
        private readonly SwaggerDocsConfig docs;

        public SwaggerUiHandler(SwaggerUiConfig config, SwaggerDocsConfig docs)
        {
            this.config = config;
            this.docs = docs;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var asset = (string)request.GetRouteData().Values["assetPath"];
            var folder = Environment.GetEnvironmentVariable("SWAGGER_UI_DIST") ?? "";
            Assembly assembly;
            if (asset.StartsWith("ext/") && config.Scripts.TryGetValue(asset.Substring(4), out assembly))
            {
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(asset.Substring(4))))
                {
                    return Answer(reader.ReadToEnd(), ".js");
                }
            }
            if (asset == "swagger-initializer.js")
            {
                return Answer("window.onload = function () {\n  window.ui = SwaggerUIBundle({\n    url: " + JsonConvert.ToString("../docs/" + Uri.EscapeDataString(docs.Info.Version)) +
                    ",\n    dom_id: '#swagger-ui',\n    deepLinking: true,\n    presets: [SwaggerUIBundle.presets.apis, SwaggerUIStandalonePreset],\n" +
                    "    plugins: [SwaggerUIBundle.plugins.DownloadUrl],\n    layout: 'StandaloneLayout'\n  });\n};\n", ".js");
            }
            var file = Path.Combine(folder, asset == "index" ? "index.html" : asset);
            if (asset.Contains("/") || asset.Contains("\\") || asset.StartsWith(".") || !File.Exists(file))
            {
                return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.NotFound, "No swagger-ui-dist file '" + asset + "' in SWAGGER_UI_DIST"));
            }
            if (asset == "index")
            {
                var scripts = string.Concat(config.Scripts.Keys.Select(k => "    <script src=\"ext/" + k + "\" charset=\"UTF-8\"></script>\n"));
                return Answer(File.ReadAllText(file).Replace("</body>", scripts + "  </body>"), ".html");
            }
            string mediaType;
            var content = new ByteArrayContent(File.ReadAllBytes(file));
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(MediaTypes.TryGetValue(Path.GetExtension(file), out mediaType) ? mediaType : "application/octet-stream");
            return Task.FromResult(new HttpResponseMessage { Content = content });
        }

        private static Task<HttpResponseMessage> Answer(string text, string extension)
        {
            return Task.FromResult(new HttpResponseMessage { Content = new StringContent(text, Encoding.UTF8, MediaTypes[extension]) });
        }
    }
}
