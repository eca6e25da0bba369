using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelveVo;
using si = MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.ServerREST
{
    /// <summary>
    /// The ERP connection over the server's REST API. Replies carry their outcome in the headers
    /// ResultType, ResultCode, ResultMessage, ResultCallID and ResultJobID and the result as a
    /// camelCase JSON body. Notifications and background-job messages arrive over the session's
    /// WebSocket.
    /// </summary>
    public partial class ERPServerRESTConnection : ERPConnection
    {
        /// <summary>
        /// Shared by every request and socket message. System.Text.Json rejects changes to options
        /// once they have been used.
        /// </summary>
        public static JsonSerializerOptions SerializerOptions { get; } = new JsonSerializerOptions()
        {
            AllowTrailingCommas = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultBufferSize = 512 * 1024,
            Converters = { new TimeSpanToStringConverter() }
        };

        /// <summary>
        /// Selects the protocol of grid queryables: 1 is OData V3, 2 OData V4, any other value the
        /// extended OData V4 source.
        /// </summary>
        public static int DataServiceMode { get; set; } = 0;

        private DateTime? m_serverTimestamp;
        private readonly BgJobManager m_jobs;
        /// <summary>
        /// Cancelled only by Dispose. That ends the notification loop and any pending connect or
        /// receive.
        /// </summary>
        private readonly CancellationTokenSource m_socketCancellation = new CancellationTokenSource();
        private ClientWebSocket m_webSocket;

        public ERPServerRESTConnection(IERPServerRESTConnectionInfo info)
        {
            Info = info;
            m_jobs = new BgJobManager(this);
            // Replies may come gzip- or deflate-compressed and are inflated transparently.
            HttpClient = new HttpClient(new TimeoutHandler(new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            }));
            HttpClient.DefaultRequestHeaders.Add("User-Agent", "MelnoTec.ERP " + LibraryVersion);
        }

        internal IERPServerRESTConnectionInfo Info { get; }

        private HttpClient HttpClient { get; set; }

        /// <summary>
        /// API version the server reported on InitializeSession.
        /// </summary>
        public uint ServerAPI { get; private set; }

        public override DateTime? ServerTimestamp => m_serverTimestamp;

        public static string LibraryVersion
        {
            get
            {
                var attributes = typeof(ERPServerRESTConnection).Assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (attributes.Length == 0)
                    return "0.0.0.0";
                return ((AssemblyFileVersionAttribute)attributes[0]).Version;
            }
        }

        /// <summary>
        /// Shakes hands with the server: sends the accepted API range and the API ident, refuses a
        /// server whose API version lies outside that range, and opens the notification socket.
        /// </summary>
        public override void InitializeSession()
        {
            try
            {
                var request = new si::InitializeRequest()
                {
                    MinServerAPI = ServerConstants.MinServerAPI,
                    MaxServerAPI = ServerConstants.MaxServerAPI,
                    APIIdent = APIIdent
                };
                var resp = Task.Run(async () => await PerformRequest<si::InitializeRequest, si::InitializeResult>(HttpMethod.Post, "sme/Core/Initialize", request).Throw()).GetAwaiter().GetResult();
                if (resp.Result != si::InitializeResultType.Ok)
                    throw new ERPInitializeException(MapTo<si::InitializeResultType, InitializeResultType>(resp.Result));
                // Both bounds are inclusive. With a range of 3 to 5, a server reporting 6 is
                // refused as InvalidClientVersion, even when it answered Ok.
                if (resp.ServerAPIVersion < ServerConstants.MinServerAPI || resp.ServerAPIVersion > ServerConstants.MaxServerAPI)
                    throw new ERPInitializeException(InitializeResultType.InvalidClientVersion);

                ServerAPI = resp.ServerAPIVersion;
                MinExportApiVersion = resp.MinExportApiVersion;
                MaxExportApiVersion = resp.MaxExportApiVersion;
                // A missing configuration yields an empty dictionary, never null.
                ServerConfiguration = resp.Configuration?.ToDictionary(k => k.Key, v => v.Value) ?? new Dictionary<string, string>();

                // The socket is open before InitializeSession returns, so no job message sent
                // after the first request can be missed.
                m_webSocket = new ClientWebSocket();
                // Blocks until the socket is connected. A connect failure throws out of
                // InitializeSession.
                Task.Run(async () => await m_webSocket.ConnectAsync(SocketUri("notifications"), m_socketCancellation.Token)).GetAwaiter().GetResult();
                // Not awaited on purpose. The loop runs until Dispose cancels
                // m_socketCancellation.
                _ = Task.Run(async () => await ProcessNotifications());
            }
            catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex))
            {
                throw ExceptionHandling.TransformException(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposedValue)
                return;
            // Set first so a second Dispose returns at once.
            disposedValue = true;
            try
            {
                // Cancel may throw from a registered callback, and disposal must still reach the
                // HttpClient. The socket itself is closed by the notification loop when it ends.
                m_socketCancellation.Cancel();
            }
            catch { }
            HttpClient?.Dispose();
            HttpClient = null;
        }

        #region requests

        /// <summary>
        /// A struct, so callers change their own copy. Code, CallId and JobId stay 0 or null when
        /// the reply lacks those headers.
        /// </summary>
        internal struct CallResult<T>
        {
            public T Response { get; set; }
            public si::RequestResultType Type { get; set; }
            public int Code { get; set; }
            public string Message { get; set; }
            public uint CallId { get; set; }
            public int? JobId { get; set; }
            public Exception Exception { get; set; }
        }

        /// <summary>
        /// With object as the request type and no body, nothing is serialized.
        /// </summary>
        internal Task<CallResult<U>> PerformRequest<U>(HttpMethod method, string path, CancellationToken cancellationToken = default)
        {
            return PerformRequest<object, U>(method, path, null, cancellationToken);
        }

        internal Task<CallResult<object>> PerformRequest<T>(HttpMethod method, string path, T req, CancellationToken cancellationToken = default)
            where T : class
        {
            // With object as U, the reply body is never read.
            return PerformRequest<T, object>(method, path, req, cancellationToken);
        }

        internal Task<CallResult<U>> PerformRequest<T, U>(HttpMethod method, string path, T req, CancellationToken cancellationToken = default)
            where T : class
        {
            // Off the thread pool (a UI thread) the request runs through Task.Run, so a caller that
            // blocks on the result does not deadlock on its synchronization context.
            if (Thread.CurrentThread.IsThreadPoolThread)
                return PerformRequestAsync<T, U>(method, path, req, cancellationToken);
            else
                return Task.Run(async () => await PerformRequestAsync<T, U>(method, path, req, cancellationToken));
        }

        private async Task<CallResult<U>> PerformRequestAsync<T, U>(HttpMethod method, string path, T req, CancellationToken cancellationToken)
            where T : class
        {
            var headers = new Dictionary<string, string>();
            // True only for the first prompt, so the handler can tell a first request from a retry
            // after a rejected code.
            bool initial = true;
            while (true)
            {
                var rv = await PerformRequestInt<T, U>(method, path, headers, req, cancellationToken);
                if (rv.Type != si::RequestResultType.SecondFactorRequired)
                    return rv;

                // The server wants a second operator: the handler shows a dialog and gives the code,
                // which is sent with the same request again.
                var args = new TwoFactorEventArgs(initial);
                initial = false;
                DoTwoFactorAuthRequired(this, args);
                // Null means no handler answered. The SecondFactorRequired result goes back with
                // its exception unchanged.
                if (args.Cancel == null)
                    return rv;
                if (args.Cancel == true)
                {
                    rv.Exception = new OperationCanceledException();
                    return rv;
                }
                // Replaces any earlier code; the loop repeats until the server stops asking.
                headers["SecondFactor"] = args.Code;
            }
        }

        private async Task<CallResult<U>> PerformRequestInt<T, U>(HttpMethod method, string path, IDictionary<string, string> headers, T req, CancellationToken cancellationToken)
            where T : class
        {
            var request = new HttpRequestMessage(method, new Uri(Info.ConnectionUri).Append(path));
            if (!string.IsNullOrEmpty(Info.Token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Info.Token);
            // Sent as Base64 of the UTF-8 text "user:password".
            if (Info.AddCredentials)
                request.Headers.Add("Credentials", Convert.ToBase64String(Encoding.UTF8.GetBytes(Info.UserName + ":" + Info.Password)));
            request.Headers.Add("SessionID", Info.SessionID);
            foreach (var h in headers)
                request.Headers.Add(h.Key, h.Value);

            // Members marked APIHeaderValue travel as headers; strings as they are, other values as JSON.
            if (req != null)
            {
                foreach (var p in req.GetType().GetProperties())
                {
                    var hValue = p.GetCustomAttribute<APIHeaderValueAttribute>();
                    // Only members marked APIHeaderValue are read, and a null value sends no
                    // header.
                    var value = hValue == null ? null : p.GetValue(req);
                    if (value != null)
                        request.Headers.Add(hValue.Name, (value as string ?? JsonSerializer.Serialize(value, SerializerOptions)).HeaderEncode());
                }
            }

            HttpContent content = null;
            HttpResponseMessage response = null;
            try
            {
                // Content passed as the request is sent as is and disposed below, so the caller
                // gives up ownership. A stream request with null Data sends an empty body.
                if (req is HttpContent httpContent)
                    content = httpContent;
                else if (req is si::IStreamRequest streamRequest)
                    content = new StreamContent(streamRequest.Data ?? Stream.Null);
                else if (req != null)
                {
                    content = new JsonContent<T>(req, SerializerOptions);
                    // Large payloads are sent gzip-compressed and chunked.
                    if (typeof(T).GetCustomAttribute<APIHugePayloadAttribute>() != null)
                    {
                        content = new CompressedContent(content, "gzip");
                        request.Headers.TransferEncodingChunked = true;
                    }
                }
                request.Content = content;

                // Only the headers are awaited here. The body must be read inside this method
                // because the response is disposed in the finally block.
                response = await HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                // A 400 reply still carries its outcome in the Result headers.
                if (response.StatusCode != HttpStatusCode.BadRequest)
                    response.EnsureSuccessStatusCode();

                var rv = HandleServerResult<U>(response);
                // An InitializeError body is parsed as InitializeResult only when the caller asked
                // for that type.
                if (rv.Type == si::RequestResultType.InitializeError && typeof(U) == typeof(si::InitializeResult))
                {
                    var init = JsonSerializer.Deserialize<si::InitializeResult>(await response.Content.ReadAsStringAsync(), SerializerOptions);
                    rv.Exception = new ERPRESTInitException(init, rv.Code, rv.Message);
                }
                else if (rv.Exception == null && typeof(si::IStreamResult).IsAssignableFrom(typeof(U)))
                {
                    // A streamed result: the body is the data and header members are read back.
                    var result = Activator.CreateInstance<U>();
                    // Copied because the response stream dies with the response. The caller owns
                    // the returned MemoryStream, rewound to 0.
                    var ms = new MemoryStream();
                    await response.Content.CopyToAsync(ms);
                    ms.Position = 0;
                    ((si::IStreamResult)result).Data = ms;
                    foreach (var p in typeof(U).GetProperties())
                    {
                        var hValue = p.GetCustomAttribute<APIHeaderValueAttribute>();
                        if (hValue != null && response.Headers.TryGetValues(hValue.Name, out var values))
                            p.SetValue(result, RESTUtil.HeaderDecode(values.First()));
                    }
                    rv.Response = result;
                }
                else if (rv.Exception == null && typeof(U) != typeof(object))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    // An empty body leaves Response at default(U).
                    if (!string.IsNullOrEmpty(body))
                        rv.Response = JsonSerializer.Deserialize<U>(body, SerializerOptions);
                }
                return rv;
            }
            finally
            {
                response?.Dispose();
                request.Dispose();
                content?.Dispose();
            }
        }

        private CallResult<T> HandleServerResult<T>(HttpResponseMessage res)
        {
            var result = new CallResult<T> { Type = si::RequestResultType.Failed };

            // A missing or unparseable ResultType yields InternalError with code -100, whatever
            // the HTTP status was.
            if (!res.Headers.TryGetValues("ResultType", out var typeValues) || !Enum.TryParse(typeValues.First(), out si::RequestResultType resType))
            {
                result.Type = si::RequestResultType.InternalError;
                result.Code = -100;
                result.Exception = GetException(result.Type, result.Code, null);
                return result;
            }
            result.Type = resType;
            if (res.Headers.TryGetValues("ResultMessage", out var messages))
                result.Message = RESTUtil.HeaderDecode(messages.First());
            if (res.Headers.TryGetValues("ResultCode", out var codes) && int.TryParse(codes.First(), out int code))
                result.Code = code;
            if (res.Headers.TryGetValues("ResultCallID", out var callIds) && uint.TryParse(callIds.First(), out uint callId))
                result.CallId = callId;
            if (res.Headers.TryGetValues("ResultJobID", out var jobIds) && int.TryParse(jobIds.First(), out int jobId))
                result.JobId = jobId;
            // Parsed with the invariant culture and round-trip kind, so an offset or UTC marker is
            // honored.
            if (res.Headers.TryGetValues("ServerTimestamp", out var times) && DateTime.TryParse(times.First(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime time))
                UpdateServerTimestamp(time);

            if (resType != si::RequestResultType.Ok)
                result.Exception = GetException(result.Type, result.Code, result.Message);
            return result;
        }

        /// <summary>
        /// Reads the result a background job sent; its ResultType must name the expected type.
        /// </summary>
        private CallResult<T> HandleServerResult<T>(si::RequestResultMessage res)
        {
            var result = new CallResult<T>
            {
                Type = res.Type,
                Code = res.Code,
                CallId = res.CallId,
                Message = res.Message
            };
            if (res.ServerTimestamp != null)
                UpdateServerTimestamp(res.ServerTimestamp.Value);

            if (result.Type == si::RequestResultType.Ok)
            {
                // Compares the unqualified type name. A mismatch gives InvalidData -9901, and a
                // result that is not a JsonElement gives -9902.
                if (res.ResultType != typeof(T).Name)
                {
                    result.Type = si::RequestResultType.InvalidData;
                    result.Code = -9901;
                }
                else if (res.Result is JsonElement element)
                    result.Response = JsonSerializer.Deserialize<T>(element.GetRawText(), SerializerOptions);
                else
                {
                    result.Type = si::RequestResultType.InvalidData;
                    result.Code = -9902;
                }
            }
            if (result.Type != si::RequestResultType.Ok)
                result.Exception = GetException(result.Type, result.Code, result.Message);
            return result;
        }

        private void UpdateServerTimestamp(DateTime time)
        {
            // The server time only moves forward; a delayed reply never sets it back.
            if (m_serverTimestamp == null || time > m_serverTimestamp)
                m_serverTimestamp = time;
        }

        internal Exception GetException(si::RequestResultType type, int code, string message)
        {
            return new ERPException(MapTo<si::RequestResultType, RequestResultType>(type), code, message);
        }

        /// <summary>
        /// Builds the exception of a failed job from its notification values "type", "code" and
        /// "message"; a missing or unknown type counts as Failed.
        /// </summary>
        internal Exception GetException(Dictionary<string, string> values)
        {
            var type = si::RequestResultType.Failed;
            int code = 0;
            string message = null;
            if (values != null)
            {
                // "type" is accepted as a defined number first, then as an enum name. When the key
                // is missing, t stays null and Failed remains.
                if (values.TryGetValue("type", out var t) && int.TryParse(t, out int iType) && Enum.IsDefined(typeof(si::RequestResultType), iType))
                    type = (si::RequestResultType)iType;
                else if (t != null && Enum.TryParse(t, out si::RequestResultType eType))
                    type = eType;
                if (values.TryGetValue("code", out var c))
                    int.TryParse(c, out code);
                values.TryGetValue("message", out message);
            }
            return GetException(type, code, message);
        }

        /// <summary>
        /// Sends a request that the server may run as a background job. Without a ResultJobID the
        /// reply is the result; with one, the job's messages on the socket report progress, errors
        /// and, when needsResult is set, the result.
        /// </summary>
        private async Task<U> PerformBackgroundRequest<T, U>(HttpMethod method, string path, T req, IProgressStatus progStatus, bool needsResult)
            where T : class
        {
            var rv = await PerformRequest<T, U>(method, path, req);
            // Errors of the request itself are thrown before any job is created.
            if (rv.Exception != null)
                throw rv.Exception;
            if (rv.JobId == null)
                return rv.Response;

            var message = await m_jobs.CreateJob(rv.JobId.Value, progStatus, needsResult);
            // When needsResult is false or no result message arrived, the caller gets default(U).
            if (!needsResult || message == null)
                return default;
            return HandleServerResult<U>(message).Throw();
        }

        private T[] MapArray<TSource, T>(TSource[] source)
        {
            // A null array maps to null, not to an empty array.
            return source?.Select(s => MapTo<TSource, T>(s)).ToArray();
        }

        #endregion

        #region notifications

        private Uri SocketUri(string name)
        {
            // The session ID is URL-encoded because it forms a path segment. An https URI becomes
            // wss and every other scheme becomes ws.
            var ub = new UriBuilder(new Uri(Info.ConnectionUri).Append($"sme/Core/socket/{WebUtility.UrlEncode(Info.SessionID)}/{name}"));
            ub.Scheme = ub.Scheme == "https" ? "wss" : "ws";
            return ub.Uri;
        }

        /// <summary>
        /// Reads the session's socket until the connection is disposed; a dropped socket is opened
        /// again. Notifications are dispatched, job messages go to the job manager.
        /// </summary>
        private async Task ProcessNotifications()
        {
            // Messages larger than 8 KiB are assembled across frames in the MemoryStream.
            var buffer = new ArraySegment<byte>(new byte[8192]);
            while (!m_socketCancellation.IsCancellationRequested)
            {
                try
                {
                    // Also taken after a Close frame, because the state is then no longer Open.
                    if (m_webSocket.State != WebSocketState.Open)
                    {
                        m_webSocket.Dispose();
                        m_webSocket = new ClientWebSocket();
                        await m_webSocket.ConnectAsync(SocketUri("notifications"), m_socketCancellation.Token);
                    }

                    while (m_webSocket.State == WebSocketState.Open)
                    {
                        using (var ms = new MemoryStream())
                        {
                            WebSocketReceiveResult result;
                            do
                            {
                                result = await m_webSocket.ReceiveAsync(buffer, m_socketCancellation.Token);
                                if (result.MessageType == WebSocketMessageType.Close)
                                    break;
                                ms.Write(buffer.Array, buffer.Offset, result.Count);
                            }
                            while (!result.EndOfMessage);

                            // Binary and close frames are ignored.
                            if (result.MessageType != WebSocketMessageType.Text)
                                continue;
                            ms.Position = 0;
                            var msg = await JsonSerializer.DeserializeAsync<WebSocketMessage>(ms, SerializerOptions);
                            HandleSocketMessage(msg);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Only Dispose cancels the token, so this ends the loop for good.
                    break;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    // Other errors are logged, and the retry waits 1 s so that an unreachable
                    // server does not cause a busy loop.
                    await Task.Delay(1000);
                }
            }

            try
            {
                // Close errors are ignored, so ConnectionDisconnected is raised whenever the loop
                // ends.
                if (m_webSocket.State == WebSocketState.Open)
                    await m_webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch { }
            ConnectionDisconnected();
        }

        private void HandleSocketMessage(WebSocketMessage msg)
        {
            switch (msg.Type)
            {
                case "Notification":
                    DispatchNotifications(MapArray<si::Notification, Notification>(msg.GetData<si::Notification[]>()));
                    break;
                case "JobNotification":
                    m_jobs.ProcessJobMessage(msg.GetData<si::JobNotificationMessage>());
                    break;
                case "JobResult":
                    m_jobs.ProcessJobResult(msg.GetData<si::JobResultMessage>());
                    break;
                case "Ping":
                    var pong = new WebSocketMessage<object> { Type = "Pong" };
                    // Not awaited, so a failed send does not stop the receive loop.
                    _ = m_webSocket.SendAsync(pong.Serialize(), WebSocketMessageType.Text, true, m_socketCancellation.Token);
                    break;
                case "Pong":
                    break;
                default:
                    // Unknown types are only logged, so a newer server message does not break the
                    // loop.
                    Logging.WriteError($"Ignoring invalid message '{msg.Type}'.");
                    break;
            }
        }

        #endregion
    }
}
