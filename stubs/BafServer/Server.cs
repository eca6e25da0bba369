// Stand-in for the BAF application server (not the real server): listens on 127.0.0.1 at the port
// it is given (0 picks a free one) and answers each connection with one call, or one background
// job's WebSocket.
using System.IO;
using StandInServer;

namespace BafServer
{
    public class Server : TcpServer
    {
        private readonly Api m_api;

        public Store Store { get; }

        public Server(Store store, int port = 0) : base(port)
        {
            Store = store;
            m_api = new Api(store, () => BaseUri);
        }

        /// <summary>Answers the one request on the stream, or runs a background job over it.</summary>
        protected override void Answer(Stream stream)
        {
            var reader = new ConnectionReader(stream);
            var req = Request.Read(reader, stream);
            if (req != null && !m_api.TryServeSocket(req, stream, reader))
                m_api.Handle(req).Write(stream);
        }
    }
}
