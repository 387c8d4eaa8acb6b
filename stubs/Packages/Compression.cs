// Stand-in for the System.Net.Http.Extensions.Compression.Core and
// Microsoft.AspNet.WebApi.Extensions.Compression.Server packages (not served here):
// gzip/deflate compressors and a DelegatingHandler that compresses responses per Accept-Encoding.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Extensions.Compression.Core.Interfaces;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.Http.Extensions.Compression.Core.Interfaces
{
    public interface ICompressor
    {
        /// <summary>Content-coding token, e.g. "gzip".</summary>
        string EncodingType { get; }
        Task Compress(Stream source, Stream destination);
        Task Decompress(Stream source, Stream destination);
    }
}

namespace System.Net.Http.Extensions.Compression.Core.Compressors
{
    public abstract class StreamCompressor : ICompressor
    {
        public abstract string EncodingType { get; }
        protected abstract Stream Wrap(Stream inner, CompressionMode mode);

        public async Task Compress(Stream source, Stream destination)
        {
            using (var z = Wrap(destination, CompressionMode.Compress))
                await source.CopyToAsync(z).ConfigureAwait(false);
        }

        public async Task Decompress(Stream source, Stream destination)
        {
            using (var z = Wrap(source, CompressionMode.Decompress))
                await z.CopyToAsync(destination).ConfigureAwait(false);
        }
    }

    public class GZipCompressor : StreamCompressor
    {
        public override string EncodingType => "gzip";
        protected override Stream Wrap(Stream inner, CompressionMode mode) => new GZipStream(inner, mode, leaveOpen: true);
    }

    public class DeflateCompressor : StreamCompressor
    {
        public override string EncodingType => "deflate";
        protected override Stream Wrap(Stream inner, CompressionMode mode) => new DeflateStream(inner, mode, leaveOpen: true);
    }
}

namespace Microsoft.AspNet.WebApi.Extensions.Compression.Server
{
    public class ServerCompressionHandler : DelegatingHandler
    {
        private readonly ICompressor[] compressors;

        public ServerCompressionHandler(params ICompressor[] compressors)
        {
            this.compressors = (compressors ?? new ICompressor[0]).Where(c => c != null).ToArray();
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // Any response body without a content encoding is compressed here whatever its size,
            // unlike the package's handler, which leaves bodies under its size threshold (860
            // bytes by default) uncompressed.
            if (response?.Content == null || response.Content.Headers.ContentEncoding.Count > 0) return response;
            var compressor = Choose(request.Headers.AcceptEncoding);
            if (compressor == null) return response;
            var original = response.Content;
            var bytes = await original.ReadAsByteArrayAsync().ConfigureAwait(false);
            byte[] packed;
            using (var src = new MemoryStream(bytes))
            using (var dst = new MemoryStream())
            {
                await compressor.Compress(src, dst).ConfigureAwait(false);
                packed = dst.ToArray();
            }
            var content = new ByteArrayContent(packed);
            foreach (var h in original.Headers)
                if (!h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            content.Headers.ContentEncoding.Add(compressor.EncodingType);
            content.Headers.ContentLength = packed.Length;
            response.Content = content;
            original.Dispose();
            return response;
        }

        /// <summary>Highest-q acceptable encoding we support; ties go to the earlier compressor. "*" matches any.</summary>
        private ICompressor Choose(HttpHeaderValueCollection<StringWithQualityHeaderValue> accepted)
        {
            ICompressor best = null;
            double bestQ = 0;
            foreach (var c in compressors)
            {
                var exact = accepted.FirstOrDefault(a => string.Equals(a.Value, c.EncodingType, StringComparison.OrdinalIgnoreCase));
                var entry = exact ?? accepted.FirstOrDefault(a => a.Value == "*");
                if (entry == null) continue;
                var q = entry.Quality ?? 1.0;
                if (q > bestQ) { best = c; bestQ = q; }
            }
            return best;
        }
    }
}
