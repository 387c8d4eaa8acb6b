/*
 * Calls the diagnostic routes without credentials and checks their answers. These are the
 * success/results envelope with the two version headers, status codes chosen by a query parameter,
 * a 404 with a bare message for an unknown status, and 501 routed through the exception logger
 * into the site's log file. They also cover gzip or deflate compression as the client asks and a
 * Basic challenge on the protected routes.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    public class DiagnosticsTests
    {
        /// <summary>
        /// Each row pairs a route with the exact results text it must answer; api/testping answers
        /// an empty string.
        /// </summary>
        [Theory]
        [InlineData("api/test", "OK Private server")]
        [InlineData("api/testping", "")]
        [InlineData("api/v1/test/v", "V1")]
        [InlineData("api/v2/test/v", "V2")]
        public void AnonymousDiagnosticsAnswerInTheEnvelopeWithVersionHeaders(string path, string expected)
        {
            var response = Site.Get(path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = Site.Json(response);
            Assert.True((bool)body["success"]);
            Assert.Equal(expected, (string)body["results"]);
            // Single() also checks that each version header is sent exactly once.
            Assert.Equal("10.0.25", response.Headers.GetValues("server_version").Single());
            Assert.Equal("10.0.25.0", response.Headers.GetValues("server_version_name").Single());
        }

        [Fact]
        public void ErrorLogAnswersAnEmptyEnvelope()
        {
            var response = Site.Get("api/test/errorlog?errorMesage=x");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.True((bool)Site.Json(response)["success"]);
        }

        [Theory]
        [InlineData(400, HttpStatusCode.BadRequest)]
        [InlineData(401, HttpStatusCode.Unauthorized)]
        [InlineData(404, HttpStatusCode.NotFound)]
        [InlineData(500, HttpStatusCode.InternalServerError)]
        public void ErrorsAnswerTheStatusAskedFor(int status, HttpStatusCode expected)
        {
            Assert.Equal(expected, Site.Get("api/test/errors?httpStatus=" + status).StatusCode);
        }

        [Fact]
        public void AnUnknownStatusAnswers404WithTheMessage()
        {
            // 7 is not among the mapped statuses, so the answer is 404 with a bare JSON string as
            // its body rather than the envelope, which is why the whole body is cast to string.
            var response = Site.Get("api/test/errors?httpStatus=7");
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal("Error not found", (string)Site.Json(response));
        }

        [Fact]
        public void NotImplementedGoesThroughTheExceptionLogger()
        {
            // 501 is not answered as 501: the thrown NotImplementedException comes back as 500,
            // with its type named in the body.
            var response = Site.Get("api/test/errors?httpStatus=501");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal("System.NotImplementedException", (string)Site.Json(response)["ExceptionType"]);
            var log = System.Environment.GetEnvironmentVariable("SITE_LOG");
            // FileShare.ReadWrite lets the file be read while the site may still hold it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // The exception logger's entries start with their ISO time, unlike the trace writer's.
                Assert.Matches(@"\[\d{4}-\d\d-\d\dT[\d:.]+Z\] System\.NotImplementedException", reader.ReadToEnd());
            }
        }

        [Theory]
        [InlineData("gzip")]
        [InlineData("deflate")]
        public void AnswersAreCompressedAsTheClientAccepts(string encoding)
        {
            // Each request accepts a single encoding, so the answer must use exactly that one.
            var response = Site.Send(HttpMethod.Get, "api/test", extra: r => r.Headers.AcceptEncoding.ParseAdd(encoding));
            Assert.Equal(encoding, response.Content.Headers.ContentEncoding.Single());
            var packed = new MemoryStream(response.Content.ReadAsByteArrayAsync().Result);
            // The decompressor is chosen to match the requested encoding; reading the JSON through
            // it shows the body really was compressed.
            Stream unpacked = encoding == "gzip" ? (Stream)new GZipStream(packed, CompressionMode.Decompress) : new DeflateStream(packed, CompressionMode.Decompress);
            Assert.Equal("OK Private server", (string)JToken.Parse(new StreamReader(unpacked).ReadToEnd())["results"]);
        }

        [Theory]
        [InlineData("api/test/time")]
        [InlineData("api/getuser")]
        public void ProtectedRoutesWithoutCredentialsAnswer401(string path)
        {
            var response = Site.Get(path);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // Protected routes must challenge with the Basic scheme.
            Assert.Equal("Basic", response.Headers.WwwAuthenticate.Single().Scheme);
        }
    }
}
