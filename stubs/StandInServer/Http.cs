// Shared by the server stand-ins (stubs/BafServer, stubs/DmsServer, stubs/ErpServer), not a real
// server: the HTTP/1.1 side - a small reader of one request over a TCP connection and the writer of
// a reply in the clients' convention.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace StandInServer
{
    /// <summary>Buffered byte reader over the connection; the WebSocket reads on through it.</summary>
    public class ConnectionReader
    {
        private readonly Stream m_stream;
        private readonly byte[] m_buffer = new byte[16384];
        private int m_pos, m_len;

        public ConnectionReader(Stream stream) { m_stream = stream; }

        public int ReadByte()
        {
            if (m_pos == m_len)
            {
                m_len = m_stream.Read(m_buffer, 0, m_buffer.Length);
                m_pos = 0;
                if (m_len <= 0) { m_len = 0; return -1; }
            }
            return m_buffer[m_pos++];
        }

        public string ReadLine()
        {
            var sb = new StringBuilder();
            int b;
            while ((b = ReadByte()) >= 0 && b != '\n')
                if (b != '\r') sb.Append((char)b);
            return b < 0 && sb.Length == 0 ? null : sb.ToString();
        }

        public byte[] ReadBytes(long count)
        {
            var data = new byte[count];
            for (long i = 0; i < count; i++)
            {
                int b = ReadByte();
                if (b < 0) throw new EndOfStreamException();
                data[i] = (byte)b;
            }
            return data;
        }
    }

    public class Request
    {
        public string Method { get; set; }
        /// <summary>Decoded path segments, e.g. dms, FileBrowser, GetChildEntries.</summary>
        public string[] Segments { get; set; }
        public Dictionary<string, string> Query { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body { get; set; } = new byte[0];

        public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;

        public string BodyText => Encoding.UTF8.GetString(Body);

        /// <summary>Segments after the pattern's fixed ones ('*' matches one), or null.</summary>
        public string[] Match(string method, string pattern)
        {
            var parts = pattern.Split('/');
            if (Method != method || Segments.Length != parts.Length)
                return null;
            var args = new List<string>();
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] == "*")
                    args.Add(Segments[i]);
                else if (!string.Equals(parts[i], Segments[i], StringComparison.OrdinalIgnoreCase))
                    return null;
            }
            return args.ToArray();
        }

        /// <summary>Reads one request head and body (chunked or gzip'd as well); null when the peer closed the connection.</summary>
        public static Request Read(ConnectionReader reader, Stream stream)
        {
            var line = reader.ReadLine();
            if (string.IsNullOrEmpty(line))
                return null;
            var parts = line.Split(' ');
            var req = new Request { Method = parts[0] };
            string target = parts[1];
            int queryStart = target.IndexOf('?');
            string path = queryStart < 0 ? target : target.Substring(0, queryStart);
            req.Segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(WebUtility.UrlDecode).ToArray();
            if (queryStart >= 0)
            {
                foreach (var kv in target.Substring(queryStart + 1).Split('&').Where(s => s.Length > 0))
                {
                    int equalsAt = kv.IndexOf('=');
                    req.Query[WebUtility.UrlDecode(equalsAt < 0 ? kv : kv.Substring(0, equalsAt))] = equalsAt < 0 ? "" : WebUtility.UrlDecode(kv.Substring(equalsAt + 1));
                }
            }
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                int colonAt = line.IndexOf(':');
                if (colonAt > 0)
                    req.Headers[line.Substring(0, colonAt).Trim()] = line.Substring(colonAt + 1).Trim();
            }

            if (string.Equals(req.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(cont, 0, cont.Length);
            }

            if ((req.Header("Transfer-Encoding") ?? "").IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                using (var ms = new MemoryStream())
                {
                    long size;
                    while ((size = long.Parse(reader.ReadLine().Split(';')[0].Trim(), NumberStyles.HexNumber)) > 0)
                    {
                        var chunk = reader.ReadBytes(size);
                        ms.Write(chunk, 0, chunk.Length);
                        reader.ReadLine();
                    }
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    req.Body = ms.ToArray();
                }
            }
            else if (long.TryParse(req.Header("Content-Length"), out long length) && length > 0)
            {
                req.Body = reader.ReadBytes(length);
            }

            if (string.Equals(req.Header("Content-Encoding"), "gzip", StringComparison.OrdinalIgnoreCase))
            {
                using (var gz = new GZipStream(new MemoryStream(req.Body), CompressionMode.Decompress))
                using (var ms = new MemoryStream())
                {
                    gz.CopyTo(ms);
                    req.Body = ms.ToArray();
                }
            }
            return req;
        }
    }

    /// <summary>
    /// A reply in the clients' convention: the outcome in the ResultType, ResultCode and ResultMessage
    /// headers (errors go out as 400, which the clients read through the headers), then the body.
    /// </summary>
    public abstract class ReplyBase
    {
        public int Status { get; set; } = 200;
        public int Code { get; set; }
        public string Message { get; set; }
        public string ContentType { get; set; } = "application/json; charset=utf-8";
        /// <summary>Headers beside the outcome, e.g. ResultJobID or a file's size.</summary>
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        /// <summary>The ResultType header; null leaves out ResultType and ResultCode.</summary>
        protected abstract string ResultTypeName { get; }

        protected abstract byte[] Content { get; }

        public void Write(Stream stream)
        {
            var body = Content;
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(Status).Append(' ').Append(Status == 200 ? "OK" : Status == 400 ? "Bad Request" : Status == 401 ? "Unauthorized" : "Not Found").Append("\r\n");
            if (ResultTypeName != null)
            {
                sb.Append("ResultType: ").Append(ResultTypeName).Append("\r\n");
                sb.Append("ResultCode: ").Append(Code.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            }
            if (Message != null)
                sb.Append("ResultMessage: ").Append(HeaderEncode(Message)).Append("\r\n");
            foreach (var h in Headers)
                sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            sb.Append("ServerTimestamp: ").Append(DateTime.UtcNow.ToString("o")).Append("\r\n");
            sb.Append("Content-Type: ").Append(ContentType).Append("\r\n");
            sb.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            sb.Append("Connection: close\r\n\r\n");
            var head = Encoding.ASCII.GetBytes(sb.ToString());
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        /// <summary>Header values stay ASCII: other UTF-8 bytes, '%' and '+' go as %XX.</summary>
        private static string HeaderEncode(string value) =>
            string.Concat(Encoding.UTF8.GetBytes(value).Select(b => b < 32 || b > 126 || b == '%' || b == '+' ? "%" + b.ToString("X2") : ((char)b).ToString()));
    }
}
