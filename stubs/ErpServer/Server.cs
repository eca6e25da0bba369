// Stand-in for the ERP server (not the real server): a TCP listener on 127.0.0.1 that reads one
// HTTP/1.1 request per connection and answers it, or keeps the connection as a session's
// WebSocket (RFC 6455). HttpListener under Mono cannot accept WebSockets, so both are done here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ErpServer
{
    public class Server : IDisposable
    {
        private readonly TcpListener m_listener;
        private readonly Api m_api;

        public Server(Store store, int port = 0)
        {
            Store = store;
            m_api = new Api(store);
            m_listener = new TcpListener(IPAddress.Loopback, port);
        }

        public Store Store { get; }

        public int Port { get; private set; }

        public Uri BaseUri => new Uri("http://127.0.0.1:" + Port + "/");

        public void Start()
        {
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await m_listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        private void Serve(TcpClient client)
        {
            using (client)
                Serve(client.GetStream());
        }

        /// <summary>
        /// Answers the one request on the stream, or keeps it as a session's socket until it ends.
        /// Another listener on whose address the ERP calls (sme/...) arrive can hand them on here.
        /// </summary>
        public void Serve(Stream stream)
        {
            try
            {
                var conn = new Connection(stream);
                var req = HttpRequest.Read(conn);
                if (req == null)
                    return;
                if (string.Equals(req.Header("Upgrade"), "websocket", StringComparison.OrdinalIgnoreCase))
                    m_api.ServeSocket(req, WebSocket.Accept(req, conn));
                else
                    m_api.Handle(req).Write(conn.Stream);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ErpServer: " + ex.Message);
            }
        }

        public void Dispose() => m_listener.Stop();
    }

    /// <summary>Buffered reading of one connection; a WebSocket reads on through it.</summary>
    internal class Connection
    {
        private readonly byte[] m_buffer = new byte[16384];
        private int m_pos, m_len;

        public Connection(Stream stream) { Stream = stream; }

        public Stream Stream { get; }

        public int ReadByte()
        {
            if (m_pos == m_len)
            {
                m_len = Stream.Read(m_buffer, 0, m_buffer.Length);
                m_pos = 0;
                if (m_len <= 0)
                {
                    m_len = 0;
                    return -1;
                }
            }
            return m_buffer[m_pos++];
        }

        public string ReadLine()
        {
            var sb = new StringBuilder();
            int b;
            while ((b = ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                    sb.Append((char)b);
            }
            return b < 0 && sb.Length == 0 ? null : sb.ToString();
        }

        public byte[] ReadBytes(long count)
        {
            var data = new byte[count];
            for (long i = 0; i < count; i++)
            {
                int b = ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                data[i] = (byte)b;
            }
            return data;
        }
    }

    public class HttpRequest
    {
        public string Method { get; private set; }
        public string[] Segments { get; private set; }
        public Dictionary<string, string> Query { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body { get; private set; } = new byte[0];

        public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;

        public string BodyText => Encoding.UTF8.GetString(Body);

        internal static HttpRequest Read(Connection conn)
        {
            var line = conn.ReadLine();
            if (string.IsNullOrEmpty(line))
                return null;
            var parts = line.Split(' ');
            var req = new HttpRequest { Method = parts[0] };
            var target = parts[1];
            int q = target.IndexOf('?');
            req.Segments = (q < 0 ? target : target.Substring(0, q)).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            if (q >= 0)
            {
                foreach (var kv in target.Substring(q + 1).Split('&').Where(s => s.Length > 0))
                {
                    int e = kv.IndexOf('=');
                    req.Query[Uri.UnescapeDataString(e < 0 ? kv : kv.Substring(0, e))] = e < 0 ? "" : Uri.UnescapeDataString(kv.Substring(e + 1).Replace('+', ' '));
                }
            }
            while (!string.IsNullOrEmpty(line = conn.ReadLine()))
            {
                int c = line.IndexOf(':');
                if (c > 0)
                    req.Headers[line.Substring(0, c).Trim()] = line.Substring(c + 1).Trim();
            }
            if (string.Equals(req.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                conn.Stream.Write(cont, 0, cont.Length);
            }

            if ((req.Header("Transfer-Encoding") ?? "").IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var ms = new MemoryStream();
                long size;
                while ((size = long.Parse(conn.ReadLine().Split(';')[0].Trim(), NumberStyles.HexNumber)) > 0)
                {
                    var chunk = conn.ReadBytes(size);
                    ms.Write(chunk, 0, chunk.Length);
                    conn.ReadLine();
                }
                while (!string.IsNullOrEmpty(conn.ReadLine())) { }
                req.Body = ms.ToArray();
            }
            else if (long.TryParse(req.Header("Content-Length"), out long length) && length > 0)
                req.Body = conn.ReadBytes(length);

            if (string.Equals(req.Header("Content-Encoding"), "gzip", StringComparison.OrdinalIgnoreCase))
            {
                using (var gz = new System.IO.Compression.GZipStream(new MemoryStream(req.Body), System.IO.Compression.CompressionMode.Decompress))
                using (var ms = new MemoryStream())
                {
                    gz.CopyTo(ms);
                    req.Body = ms.ToArray();
                }
            }
            return req;
        }

        /// <summary>Reverse of the client's header encoding (%XX for bytes outside plain ASCII).</summary>
        public static string HeaderDecode(string value)
        {
            if (value == null)
                return null;
            var bytes = new List<byte>();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '%' && i + 2 < value.Length)
                {
                    bytes.Add(byte.Parse(value.Substring(i + 1, 2), NumberStyles.HexNumber));
                    i += 2;
                }
                else
                    bytes.Add((byte)value[i]);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }

    /// <summary>
    /// A reply in the client's convention: ResultType, ResultCode, ResultMessage and ResultJobID
    /// headers; errors go out as 400.
    /// </summary>
    public class Reply
    {
        public int Status { get; set; } = 200;
        public string ResultType { get; set; } = "Ok";
        public int Code { get; set; }
        public string Message { get; set; }
        public int? JobId { get; set; }
        public byte[] Body { get; set; } = Encoding.UTF8.GetBytes("{}");
        public string ContentType { get; set; } = "application/json; charset=utf-8";
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public static Reply Json(string json) => new Reply { Body = Encoding.UTF8.GetBytes(json) };

        public static Reply Error(string type, string message = null, int code = 0) =>
            new Reply { Status = 400, ResultType = type, Message = message, Code = code };

        internal void Write(Stream stream)
        {
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(Status).Append(Status == 200 ? " OK" : Status == 400 ? " Bad Request" : " Not Found").Append("\r\n");
            if (ResultType != null)
            {
                sb.Append("ResultType: ").Append(ResultType).Append("\r\n");
                sb.Append("ResultCode: ").Append(Code.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            }
            if (Message != null)
                sb.Append("ResultMessage: ").Append(HeaderEncode(Message)).Append("\r\n");
            if (JobId != null)
                sb.Append("ResultJobID: ").Append(JobId.Value.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            foreach (var h in Headers)
                sb.Append(h.Key).Append(": ").Append(HeaderEncode(h.Value)).Append("\r\n");
            sb.Append("ServerTimestamp: ").Append(DateTime.UtcNow.ToString("o")).Append("\r\n");
            sb.Append("Content-Type: ").Append(ContentType).Append("\r\n");
            sb.Append("Content-Length: ").Append(Body.Length).Append("\r\nConnection: close\r\n\r\n");
            var head = Encoding.ASCII.GetBytes(sb.ToString());
            stream.Write(head, 0, head.Length);
            stream.Write(Body, 0, Body.Length);
            stream.Flush();
        }

        private static string HeaderEncode(string value) =>
            string.Concat(Encoding.UTF8.GetBytes(value).Select(b => b < 32 || b > 126 || b == '%' ? "%" + b.ToString("X2") : ((char)b).ToString()));
    }

    /// <summary>The server end of a WebSocket: text frames out, text frames in.</summary>
    public class WebSocket
    {
        private readonly Connection m_conn;
        private readonly object m_sendLock = new object();
        private bool m_closed;

        private WebSocket(Connection conn) { m_conn = conn; }

        internal static WebSocket Accept(HttpRequest req, Connection conn)
        {
            string accept;
            using (var sha = SHA1.Create())
                accept = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(req.Header("Sec-WebSocket-Key") + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            var head = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            conn.Stream.Write(head, 0, head.Length);
            conn.Stream.Flush();
            return new WebSocket(conn);
        }

        public bool IsClosed => m_closed;

        public void SendText(string text) => Send(0x1, Encoding.UTF8.GetBytes(text));

        private void Send(int opcode, byte[] payload)
        {
            lock (m_sendLock)
            {
                if (m_closed)
                    return;
                var frame = new MemoryStream();
                frame.WriteByte((byte)(0x80 | opcode));
                if (payload.Length < 126)
                    frame.WriteByte((byte)payload.Length);
                else if (payload.Length <= ushort.MaxValue)
                {
                    frame.WriteByte(126);
                    frame.WriteByte((byte)(payload.Length >> 8));
                    frame.WriteByte((byte)payload.Length);
                }
                else
                {
                    frame.WriteByte(127);
                    for (int i = 7; i >= 0; i--)
                        frame.WriteByte((byte)((long)payload.Length >> (8 * i)));
                }
                frame.Write(payload, 0, payload.Length);
                try
                {
                    m_conn.Stream.Write(frame.ToArray(), 0, (int)frame.Length);
                    m_conn.Stream.Flush();
                }
                catch (IOException)
                {
                    m_closed = true;
                }
                if (opcode == 0x8)
                    m_closed = true;
            }
        }

        /// <summary>The next text message; null once the client closed or the connection ended.</summary>
        public string ReceiveText()
        {
            var message = new MemoryStream();
            while (true)
            {
                int b0 = m_conn.ReadByte(), b1 = m_conn.ReadByte();
                if (b0 < 0 || b1 < 0)
                {
                    m_closed = true;
                    return null;
                }
                long len = b1 & 0x7F;
                if (len == 126)
                    len = (m_conn.ReadByte() << 8) | m_conn.ReadByte();
                else if (len == 127)
                {
                    len = 0;
                    for (int i = 0; i < 8; i++)
                        len = (len << 8) | (uint)m_conn.ReadByte();
                }
                var mask = (b1 & 0x80) != 0 ? m_conn.ReadBytes(4) : null;
                var payload = m_conn.ReadBytes(len);
                for (int i = 0; mask != null && i < payload.Length; i++)
                    payload[i] ^= mask[i % 4];
                switch (b0 & 0x0F)
                {
                    case 0x8:
                        Send(0x8, new byte[] { 0x03, 0xE8 });
                        return null;
                    case 0x9:
                        Send(0xA, payload);
                        continue;
                    case 0xA:
                        continue;
                }
                message.Write(payload, 0, payload.Length);
                if ((b0 & 0x80) != 0)
                    return Encoding.UTF8.GetString(message.ToArray());
            }
        }
    }
}
