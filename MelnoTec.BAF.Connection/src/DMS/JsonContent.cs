/*
 * Wraps a value as HTTP content labeled application/json. When the content is sent,
 * System.Text.Json serializes the value directly into the outgoing stream using the given options.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace MelnoTec.DMS
{
    internal class JsonContent<T> : HttpContent
    {
        private readonly T m_value;
        private JsonSerializerOptions m_options;

        public JsonContent(
            T value,
            JsonSerializerOptions serializerOptions)
        {
            m_value = value;
            m_options = serializerOptions;
            // The content type carries no charset parameter.
            Headers.ContentType = new MediaTypeHeaderValue("application/json");
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            return JsonSerializer.SerializeAsync(
                stream,
                m_value,
                m_options);
        }

        /// <summary>
        /// Reporting that the length is unknown means the body size is not known in advance, so no
        /// Content-Length is computed from it.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = -1;
            return false;
        }
    }
}
