using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.Debugging
{
    /// <summary>
    /// One HTTP request on a socket the inspector's listener accepted, and its response: the
    /// request line and headers as read (RawRequest), the URL and whether it asks for a WebSocket;
    /// the response is written when it is disposed or closed, or the socket is handed over whole
    /// (TakeOver) to the script engine's debugger.
    /// </summary>
    internal sealed class WebContext
    {
        private WebContext(Socket socket, List<string> rawRequest)
        {
            RawRequest = rawRequest;
            Request = new WebContextRequest(rawRequest);
            Response = new WebContextResponse(socket);
        }

        public IList<string> RawRequest { get; }

        public WebContextRequest Request { get; }

        public WebContextResponse Response { get; }

        /// <summary>
        /// Reads the request line and headers (up to the empty line) byte by byte, so nothing after
        /// them is taken from the socket.
        /// </summary>
        public static Task<WebContext> CreateAsync(Socket socket)
        {
            return Task.Run(() =>
            {
                var lines = new List<string>();
                var line = new List<byte>();
                var buffer = new byte[1];
                while (socket.Receive(buffer) == 1)
                {
                    if (buffer[0] == '\n')
                    {
                        string text = Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r');
                        line.Clear();
                        if (text.Length == 0)
                            break;
                        lines.Add(text);
                    }
                    else
                    {
                        line.Add(buffer[0]);
                    }
                }
                return new WebContext(socket, lines);
            });
        }
    }

    internal sealed class WebContextRequest
    {
        internal WebContextRequest(IList<string> rawRequest)
        {
            string[] requestLine = (rawRequest.FirstOrDefault() ?? string.Empty).Split(' ');
            RawUrl = requestLine.Length > 1 ? requestLine[1] : string.Empty;
            foreach (string header in rawRequest.Skip(1))
            {
                int colon = header.IndexOf(':');
                if (colon > 0)
                    Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            }
        }

        public string RawUrl { get; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool IsWebSocketRequest => Headers.TryGetValue("Upgrade", out string upgrade) && upgrade.Equals("websocket", StringComparison.OrdinalIgnoreCase);
    }

    internal sealed class WebContextResponse : IDisposable
    {
        private Socket m_socket;

        internal WebContextResponse(Socket socket)
        {
            m_socket = socket;
        }

        public string ContentType { get; set; }

        public int StatusCode { get; set; } = 200;

        public MemoryStream OutputStream { get; } = new MemoryStream();

        /// <summary>
        /// Hands the socket over; nothing is written or closed on it afterwards.
        /// </summary>
        public Socket TakeOver()
        {
            Socket socket = m_socket;
            m_socket = null;
            return socket;
        }

        public void Close(int statusCode)
        {
            StatusCode = statusCode;
            Dispose();
        }

        /// <summary>
        /// Writes status line, headers and body, then closes the connection.
        /// </summary>
        public void Dispose()
        {
            Socket socket = TakeOver();
            if (socket == null)
                return;
            try
            {
                var header = new StringBuilder();
                header.Append("HTTP/1.1 ").Append(StatusCode).Append(StatusCode < 400 ? " OK" : " Error").Append("\r\n");
                if (!string.IsNullOrEmpty(ContentType))
                    header.Append("Content-Type: ").Append(ContentType).Append("\r\n");
                header.Append("Content-Length: ").Append(OutputStream.Length).Append("\r\nConnection: close\r\n\r\n");
                socket.Send(Encoding.ASCII.GetBytes(header.ToString()));
                socket.Send(OutputStream.ToArray());
                socket.Shutdown(SocketShutdown.Both);
            }
            finally
            {
                socket.Close();
            }
        }
    }
}
