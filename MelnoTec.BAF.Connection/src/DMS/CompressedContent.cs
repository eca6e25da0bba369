using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace MelnoTec.DMS
{
    /// <summary>
    /// Sends another content compressed with "gzip" or "deflate", with its headers and the
    /// matching Content-Encoding.
    /// </summary>
    internal class CompressedContent : HttpContent
    {
        private readonly HttpContent m_content;
        private readonly string m_encoding;

        public CompressedContent(HttpContent content, string encoding)
        {
            m_content = content;
            m_encoding = encoding;
            foreach (var h in content.Headers)
                Headers.TryAddWithoutValidation(h.Key, h.Value);
            Headers.ContentEncoding.Add(encoding);
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            using (var compressed = m_encoding == "deflate"
                ? (Stream)new DeflateStream(stream, CompressionMode.Compress, true)
                : new GZipStream(stream, CompressionMode.Compress, true))
            {
                await m_content.CopyToAsync(compressed);
            }
        }

        /// <summary>
        /// The compressed size is only known after sending, so the body goes out chunked.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = -1;
            return false;
        }
    }
}
