// Stand-in for the DMS server (not the real server): its replies, written by the HTTP/1.1 code the
// stand-ins share (stubs/StandInServer).
using System.Text;
using StandInServer;

namespace DmsServer
{
    /// <summary>
    /// A reply in the client's convention: the outcome in the ResultType, ResultCode and
    /// ResultMessage headers, the result as camelCase JSON in the body, or a raw file body whose
    /// length goes in the size header.
    /// </summary>
    public class Reply : ReplyBase
    {
        public RequestResultType Type { get; set; } = RequestResultType.Ok;
        public object Body { get; set; }
        public byte[] RawBody { get; set; }

        public static Reply Ok(object body = null) => new Reply { Body = body };

        /// <summary>Errors go out as 400, which the client reads through the headers.</summary>
        public static Reply Error(RequestResultType type, int code = 0, string message = null, object body = null) =>
            new Reply { Status = 400, Type = type, Code = code, Message = message, Body = body };

        protected override string ResultTypeName => Type.ToString();

        // A call without a result still gets a JSON body, since the client parses every Ok body.
        protected override byte[] Content => RawBody ?? Encoding.UTF8.GetBytes(Json.Serialize(Body ?? new object()));
    }
}
