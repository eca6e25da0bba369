// Stand-in for the DMS server (not the real server): listens on 127.0.0.1 at the port it is given
// (0 picks a free one) and answers each connection with one call, or keeps it as a session's
// notification socket. Calls of other services at this address (the ERP server's sme/..., the BAF
// server's app/...) are handed on with their connection to the stand-in registered in HandOn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandInServer;

namespace DmsServer
{
    public class Server : TcpServer
    {
        private readonly Api m_api;

        public Store Store { get; }

        /// <summary>
        /// Other services at this address by the first segment of their path, e.g. "sme" for the ERP
        /// server and "app" for the BAF server: each such connection goes to the service whole.
        /// </summary>
        public Dictionary<string, Action<Stream>> HandOn { get; } = new Dictionary<string, Action<Stream>>(StringComparer.OrdinalIgnoreCase);

        public Server(Store store, int port = 0) : base(port)
        {
            Store = store;
            m_api = new Api(store);
        }

        protected override void Answer(Stream stream)
        {
            stream = RequestLine.Read(stream, out string segment);
            if (segment != null && HandOn.TryGetValue(segment, out var service))
            {
                service(stream);
                return;
            }
            var reader = new ConnectionReader(stream);
            var req = Request.Read(reader, stream);
            if (req != null && !m_api.TryServeSocket(req, stream, reader))
                m_api.Handle(req).Write(stream);
        }
    }

    /// <summary>
    /// The connection with its request line read ahead (to see whose path it names) and given back
    /// before the rest, so that whoever serves it reads the request whole.
    /// </summary>
    internal class RequestLine : Stream
    {
        private readonly Stream m_inner;
        private readonly byte[] m_line;
        private int m_pos;

        private RequestLine(Stream inner, byte[] line)
        {
            m_inner = inner;
            m_line = line;
        }

        /// <summary>Reads the request line, e.g. "POST /sme/Core/Initialize HTTP/1.1"; segment is its path's first part.</summary>
        public static Stream Read(Stream inner, out string segment)
        {
            var line = new MemoryStream();
            int b;
            while ((b = inner.ReadByte()) >= 0)
            {
                line.WriteByte((byte)b);
                if (b == '\n')
                    break;
            }
            var parts = System.Text.Encoding.ASCII.GetString(line.ToArray()).Split(' ');
            segment = parts.Length > 1 ? parts[1].Split(new[] { '/', '?' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() : null;
            return new RequestLine(inner, line.ToArray());
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (m_pos == m_line.Length)
                return m_inner.Read(buffer, offset, count);
            int n = Math.Min(count, m_line.Length - m_pos);
            Array.Copy(m_line, m_pos, buffer, offset, n);
            m_pos += n;
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count) => m_inner.Write(buffer, offset, count);
        public override void Flush() => m_inner.Flush();
        public override bool CanRead => true;
        public override bool CanWrite => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
