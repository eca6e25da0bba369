// Stand-in for the ERP server (not the real server): a TCP listener on 127.0.0.1 that reads one
// HTTP/1.1 request per connection and answers it, or keeps the connection as a session's
// WebSocket (RFC 6455), with the HTTP and WebSocket code the stand-ins share (stubs/StandInServer).
using System.IO;
using System.Text;
using StandInServer;

namespace ErpServer
{
    public class Server : TcpServer
    {
        private readonly Api m_api;

        public Server(Store store, int port = 0) : base(port)
        {
            Store = store;
            m_api = new Api(store);
        }

        public Store Store { get; }

        /// <summary>Answers the one request on the stream, or keeps it as a session's socket until it ends.</summary>
        protected override void Answer(Stream stream)
        {
            var reader = new ConnectionReader(stream);
            var req = Request.Read(reader, stream);
            if (req == null)
                return;
            if (WebSocketChannel.IsUpgrade(req))
                m_api.ServeSocket(req, WebSocketChannel.Accept(req, stream, reader));
            else
                m_api.Handle(req).Write(stream);
        }
    }

    /// <summary>
    /// A reply in the client's convention: ResultType, ResultCode, ResultMessage and ResultJobID
    /// headers; errors go out as 400.
    /// </summary>
    public class Reply : ReplyBase
    {
        public string ResultType { get; set; } = "Ok";
        public byte[] Body { get; set; } = Encoding.UTF8.GetBytes("{}");

        public static Reply Json(string json) => new Reply { Body = Encoding.UTF8.GetBytes(json) };

        public static Reply Error(string type, string message = null, int code = 0) =>
            new Reply { Status = 400, ResultType = type, Message = message, Code = code };

        protected override string ResultTypeName => ResultType;

        protected override byte[] Content => Body;
    }
}
