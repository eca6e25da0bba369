// Shared by the server stand-ins (stubs/BafServer, stubs/DmsServer, stubs/ErpServer), not a real
// server: listens on 127.0.0.1 at the port it is given (0 picks a free one) and hands each
// connection to the stand-in, which answers its one call or keeps it as a WebSocket. A TcpListener
// with its own HTTP/1.1 and RFC 6455 code, because HttpListener under Mono cannot accept WebSockets
// and the clients need one on the same port as the REST calls.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace StandInServer
{
    public abstract class TcpServer : IDisposable
    {
        private readonly TcpListener m_listener;

        protected TcpServer(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get; private set; }

        /// <summary>The address the client is given, e.g. http://127.0.0.1:8090/.</summary>
        public Uri BaseUri => new Uri("http://127.0.0.1:" + Port + "/");

        public void Start()
        {
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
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
                    return;   // stopped
                }
                _ = Task.Run(() =>
                {
                    using (client)
                        Serve(client.GetStream());
                });
            }
        }

        /// <summary>
        /// Answers the connection; another listener on whose address this server's calls arrive can
        /// hand them on here.
        /// </summary>
        public void Serve(Stream stream)
        {
            try
            {
                Answer(stream);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(GetType().Namespace + ": " + ex.Message);
            }
        }

        /// <summary>Reads the request on the stream and answers it, or serves the WebSocket it opens.</summary>
        protected abstract void Answer(Stream stream);

        public void Dispose() => m_listener.Stop();
    }
}
