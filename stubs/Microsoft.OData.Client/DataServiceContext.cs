// Stand-in for Microsoft.OData.Client (not served by NuGet): the OData V4 client context with the
// members Program calls. It sends plain HTTP GET requests (HttpWebRequest) and reads OData V4 JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.OData;
using Microsoft.OData.Edm;

namespace Microsoft.OData.Client
{
    /// <summary>Highest OData protocol version the client speaks.</summary>
    public enum ODataProtocolVersion
    {
        V4 = 0,
        V401 = 1,
    }

    /// <summary>How fetched entities are tracked; this client never tracks, whatever is set.</summary>
    public enum MergeOption
    {
        AppendOnly = 0,
        OverwriteChanges = 1,
        PreserveChanges = 2,
        NoTracking = 3,
    }

    /// <summary>
    /// Holds the service root and the hooks of one OData service; CreateQuery gives a LINQ queryable
    /// whose expression is sent as an OData query.
    /// </summary>
    public class DataServiceContext
    {
        public DataServiceContext(Uri serviceRoot) : this(serviceRoot, ODataProtocolVersion.V4)
        {
        }

        public DataServiceContext(Uri serviceRoot, ODataProtocolVersion maxProtocolVersion)
        {
            BaseUri = serviceRoot;
            MaxProtocolVersion = maxProtocolVersion;
            Format = new DataServiceClientFormat(this);
        }

        public Uri BaseUri { get; set; }

        public ODataProtocolVersion MaxProtocolVersion { get; }

        /// <summary>Gives the server type name of a client type; null uses the client name.</summary>
        public Func<Type, string> ResolveName { get; set; }

        /// <summary>Gives the client type of a server type name (from @odata.type); null uses the query type.</summary>
        public Func<string, Type> ResolveType { get; set; }

        public MergeOption MergeOption { get; set; }

        public DataServiceClientFormat Format { get; }

        /// <summary>Raised for each request before it is sent, so callers can add headers.</summary>
        public event EventHandler<SendingRequest2EventArgs> SendingRequest2;

        public virtual DataServiceQuery<T> CreateQuery<T>(string entitySetName)
        {
            return new DataServiceQuery<T>(this, entitySetName);
        }

        /// <summary>Sends a GET to the given URI and returns the body as text.</summary>
        internal string GetString(Uri uri)
        {
            var req = (HttpWebRequest)WebRequest.Create(uri);
            req.Method = "GET";
            req.Accept = "application/json;odata.metadata=minimal";
            var msg = new HttpWebRequestMessage(req);
            msg.SetHeader("OData-Version", MaxProtocolVersion == ODataProtocolVersion.V401 ? "4.01" : "4.0");
            msg.SetHeader("OData-MaxVersion", MaxProtocolVersion == ODataProtocolVersion.V401 ? "4.01" : "4.0");
            SendingRequest2?.Invoke(this, new SendingRequest2EventArgs(msg, false));
            try
            {
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse errResp)
            {
                string body;
                using (var reader = new StreamReader(errResp.GetResponseStream()))
                    body = reader.ReadToEnd();
                throw new DataServiceQueryException("An error occurred while processing this request.",
                    new DataServiceClientException(body, ex, (int)errResp.StatusCode));
            }
        }
    }

    /// <summary>Payload format of a context; only JSON is spoken.</summary>
    public class DataServiceClientFormat
    {
        private readonly DataServiceContext m_context;

        internal DataServiceClientFormat(DataServiceContext context)
        {
            m_context = context;
        }

        /// <summary>The service model handed in with UseJson, or null.</summary>
        public IEdmModel ServiceModel { get; private set; }

        public void UseJson(IEdmModel serviceModel)
        {
            ServiceModel = serviceModel;
        }

        public void UseJson()
        {
        }
    }

    /// <summary>Arguments of DataServiceContext.SendingRequest2.</summary>
    public class SendingRequest2EventArgs : EventArgs
    {
        internal SendingRequest2EventArgs(IODataRequestMessage requestMessage, bool isBatchPart)
        {
            RequestMessage = requestMessage;
            IsBatchPart = isBatchPart;
        }

        public IODataRequestMessage RequestMessage { get; }

        public bool IsBatchPart { get; }
    }

    /// <summary>A request message over an HttpWebRequest, which callers may change before it is sent.</summary>
    public class HttpWebRequestMessage : IODataRequestMessage
    {
        public HttpWebRequestMessage(HttpWebRequest request)
        {
            HttpWebRequest = request;
        }

        public HttpWebRequest HttpWebRequest { get; }

        public IEnumerable<KeyValuePair<string, string>> Headers
        {
            get
            {
                foreach (string key in HttpWebRequest.Headers.AllKeys)
                    yield return new KeyValuePair<string, string>(key, HttpWebRequest.Headers[key]);
            }
        }

        public Uri Url
        {
            get => HttpWebRequest.RequestUri;
            set => throw new NotSupportedException();
        }

        public string Method
        {
            get => HttpWebRequest.Method;
            set => HttpWebRequest.Method = value;
        }

        public string GetHeader(string headerName) => HttpWebRequest.Headers[headerName];

        public void SetHeader(string headerName, string headerValue)
        {
            // Accept and the like are restricted headers of HttpWebRequest and have their own setters.
            if (string.Equals(headerName, "Accept", StringComparison.OrdinalIgnoreCase))
                HttpWebRequest.Accept = headerValue;
            else if (string.Equals(headerName, "User-Agent", StringComparison.OrdinalIgnoreCase))
                HttpWebRequest.UserAgent = headerValue;
            else
                HttpWebRequest.Headers[headerName] = headerValue;
        }

        public Stream GetStream() => HttpWebRequest.GetRequestStream();
    }

    /// <summary>Error reply of the service: StatusCode and the body as Message.</summary>
    public class DataServiceClientException : InvalidOperationException
    {
        public DataServiceClientException(string message, Exception innerException, int statusCode) : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    /// <summary>A query that failed; the inner exception tells why.</summary>
    public class DataServiceQueryException : InvalidOperationException
    {
        public DataServiceQueryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
