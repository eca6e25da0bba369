// Stand-in for the BAF application server (not the real server): listens on 127.0.0.1 at the port
// it is given (0 picks a free one) and answers each connection with one call, or one background
// job's WebSocket.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BafServer
{
    public class Server : IDisposable
    {
        private readonly TcpListener m_listener;
        private readonly Api m_api;

        public Store Store { get; }
        public int Port { get; private set; }

        /// <summary>The address the client is given, e.g. http://127.0.0.1:8090/.</summary>
        public Uri BaseUri => new Uri("http://127.0.0.1:" + Port + "/");

        public Server(Store store, int port = 0)
        {
            Store = store;
            m_api = new Api(store, () => BaseUri);
            m_listener = new TcpListener(IPAddress.Loopback, port);
        }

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
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
                Serve(client.GetStream());
        }

        /// <summary>
        /// Answers the one request on the stream, or runs a background job over it. Another listener
        /// on whose address the BAF calls (app/...) arrive can hand them on here.
        /// </summary>
        public void Serve(Stream stream)
        {
            try
            {
                var reader = new ConnectionReader(stream);
                var req = Request.Read(reader, stream);
                if (req != null && !m_api.TryServeSocket(req, stream, reader))
                    m_api.Handle(req).Write(stream);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("BafServer: " + ex.Message);
            }
        }

        public void Dispose() => m_listener.Stop();
    }
}
