/*
 * Creates DMS documents and attachments through the API, then reads what the document service
 * wrote to disk. That is a folder per document key holding document.json, with a folder per
 * attachment id holding the file. CreateDocument posts a document and returns its key, and Attach
 * posts a multipart form with one text field and any number of files. The tests then compare the
 * stored JSON and bytes with what was sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VetWebApi.Tests
{
    /// <summary>The DMS jobs post to the PAAS stand-in (stubs/Paas), which keeps what it gets in the run folder.</summary>
    public class DmsTests
    {
        /// <summary>
        /// The folder sits beside the site's log file, so SITE_LOG must be set.
        /// </summary>
        private static readonly string Paas = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("SITE_LOG")), "paas", "PA_VET_DEMO1");

        [Fact]
        public void DocumentAnswersTheNewDocumentsKey()
        {
            var key = CreateDocument("Lameness report & photos");
            var stored = JObject.Parse(File.ReadAllText(Path.Combine(Paas, key.ToString(), "document.json")));
            // The stored user is demo_user, not the login the request used.
            Assert.Equal("VET-REPORT|Lameness report & photos|3|demo_user", $"{stored["DocumentType"]}|{stored["documentSubject"]}|{stored["ClassificationId"]}|{stored["user"]}");
        }

        [Fact]
        public void AttachmentStoresEachSentFileUnderTheDocument()
        {
            var key = CreateDocument("X-ray");
            // Two files of 70000 bytes each whose contents differ through the multiplier, so
            // swapped or mixed-up files fail the byte comparison.
            var files = new[] { 7919, 104729 }.Select(p => Enumerable.Range(0, 70000).Select(i => (byte)(i * p % 251)).ToArray()).ToArray();
            var results = Attach(key, files)["results"];
            Assert.NotEqual(Guid.Empty, Guid.Parse((string)results["AttachmentGuid"]));
            Assert.True((int)results["PackageId"] > 0);
            var attachments = JObject.Parse(File.ReadAllText(Path.Combine(Paas, key.ToString(), "document.json")))["attachments"];
            // The attachments listed in document.json must match the sent files in the order they
            // were sent.
            Assert.Equal(files, attachments.Select(a => File.ReadAllBytes(Path.Combine(Paas, key.ToString(), (string)a["AttachmentId"], "scan.png"))));
        }

        [Fact]
        public void AnAttachmentForADocumentThatDoesNotExistIsNotStored()
        {
            // 987654 is a key that no document created here has.
            var body = Attach(987654, new byte[] { 1, 2, 3 });
            // The repository answers null for the PAAS error, and the controller's GetType() on it throws.
            Assert.False((bool)body["success"]);
            Assert.StartsWith("Object reference not set", (string)body["error"]);
            // No folder may appear for the missing key.
            Assert.False(Directory.Exists(Path.Combine(Paas, "987654")));
        }

        private static int CreateDocument(string subject)
        {
            var json = new JObject { ["DocumentType"] = "VET-REPORT", ["documentSubject"] = subject, ["ClassificationId"] = 3 }.ToString();
            var body = Site.Json(Site.Send(HttpMethod.Post, "api/dms/document", Db.User, Db.Password, json: json));
            Assert.True((bool)body["success"]);
            return (int)body["results"]["DocumentKey"];
        }

        private static JToken Attach(int documentKey, params byte[][] files)
        {
            // An ordinary form field besides the files, which is no attachment.
            var content = new MultipartFormDataContent { { new StringContent("left hind leg"), "comment" } };
            foreach (var bytes in files)
            {
                var file = new ByteArrayContent(bytes);
                file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                // Every file part shares the field name file and the file name scan.png.
                content.Add(file, "file", "scan.png");
            }
            return Site.Json(Site.Send(HttpMethod.Post, "api/dms/attachment?DocumentKey=" + documentKey + "&attachmentFileName=scan.png", Db.User, Db.Password, extra: r => r.Content = content));
        }
    }
}
