/*
 * Sends REST calls to the server and turns their replies into call results, background tasks and
 * session events. A request passes from PerformRequest to PerformRequestAsync, which repeats the
 * call while the server asks for a second factor, and on to PerformRequestInt. PerformRequestInt
 * builds the URI, headers and body from the request object's attributes and reads the Result*
 * headers through HandleServerResult. PerformBackgroundRequest wraps such a call in a
 * BackgroundTask; when the reply carries a job id, HandleBackgroundJob follows the job over a
 * WebSocket and completes the task from its messages. A NotAuthenticated reply or a KillSession
 * notification leads to PerformSessionLost, which clears the session state under m_syncSemaphore
 * and raises the session-lost and reconnect events from the thread pool.
 */
using MelnoTec.Common;
using MelnoTec.DMS.Connection.ServerV2;
using Microsoft.OData.Edm;
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Net.WebSockets;
using System.ServiceModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Reflection;

namespace MelnoTec.DMS.Connection.REST
{
    public partial class ServerRESTConnection : DMSConnection, IServerConnection
    {
        /// <summary>
        /// Set to the current local time whenever HasSession changes from false to true.
        /// </summary>
        private DateTime m_lastNotificationFetch;
        /// <summary>
        /// Backing field of HasSession; write it through the property so the connection-status
        /// event fires on a change.
        /// </summary>
        private bool m_hasSession = false;
        private const uint MinServerAPI = 41;
        private const uint MaxServerAPI = 45;
        private string m_username;
        private ServerLoginFeatures m_loginFeatures;
        /// <summary>
        /// Session id placed in the background-job WebSocket path; PerformSessionLost resets it to
        /// an empty string.
        /// </summary>
        private string m_sessionId;
        private string m_srvVersion;
        private string m_loginname;
        private string m_userDisplayname;
        private uint m_srvAPI;
        private bool m_connLogin;
        /// <summary>
        /// Running notification task; PerformSessionLost cancels it through m_cancellationToken and
        /// drops the reference.
        /// </summary>
        private Task m_notificationTask;
        private ClientWebSocket m_webSocket;
        private string m_connectionUri;
        private bool m_localLogin = false;
        private Types.LanguageSettings m_LanguageSettings;
        private static IEdmModel m_dashboardV4Model;
        protected static long m_numConnecting = 0;
        private bool m_inDoLogin;
        private string m_serverId;
        private bool m_noSessionOwner;
        public static int DownloadHashMode = 0;

        /// <summary>
        /// Returns at once with a BackgroundTask whose completion source is settled when the call
        /// ends. A faulted call passes on its AggregateException, a cancelled call cancels, and a
        /// CallResult carrying an Exception fails with that exception. A reply without a job id
        /// completes with convert(Response). With a job id, HandleBackgroundJob takes over and
        /// completes the task later from WebSocket messages, applying convert to the final result
        /// there.
        /// </summary>
        private BackgroundTask<T> PerformBackgroundRequest<T, U>(Task<CallResult<U>> call, Func<U, T> convert)
        {
            BackgroundTask<T> bt = new BackgroundTask<T>();
            Task c = call.ContinueWith((t) =>
            {
                if (t.IsFaulted)
                {
                    bt.CompletionSource.SetException(t.Exception);
                    return;
                }
                if (t.IsCanceled)
                {
                    bt.CompletionSource.SetCanceled();
                    return;
                }
                CallResult<U> res = t.Result;
                if (res.Exception != null)
                {
                    bt.CompletionSource.SetException(res.Exception);
                    return;
                }
                if (res.JobId != null)
                {
                    // will asynchronously set result later...
                    HandleBackgroundJob(bt, res.JobId.ToString(), bt.CompletionSource, convert);
                }
                else
                {
                    bt.CompletionSource.SetResult(convert(res.Response));
                }
            });
            return bt;
        }

        /// <summary>
        /// Same flow as the converting overload, with the response used unchanged as the result
        /// through an identity conversion.
        /// </summary>
        private BackgroundTask<T> PerformBackgroundRequest<T>(Task<CallResult<T>> call)
        {
            BackgroundTask<T> bt = new BackgroundTask<T>();
            Task c = call.ContinueWith((t) =>
            {
                if (t.IsFaulted)
                {
                    bt.CompletionSource.SetException(t.Exception);
                    return;
                }
                if (t.IsCanceled)
                {
                    bt.CompletionSource.SetCanceled();
                    return;
                }
                CallResult<T> res = t.Result;
                if (res.Exception != null)
                {
                    bt.CompletionSource.SetException(res.Exception);
                    return;
                }
                if (res.JobId != null)
                {
                    // will asynchronously set result later...
                    HandleBackgroundJob<T, T>(bt, res.JobId.ToString(), bt.CompletionSource, (x) => x);
                }
                else
                {
                    bt.CompletionSource.SetResult(res.Response);
                }
            });
            return bt;
        }

        /// <summary>
        /// Untyped variant for calls without a typed result; it takes the same fault, cancel, error
        /// and job-id steps and completes with the raw response object.
        /// </summary>
        private BackgroundTask PerformBackgroundRequest(Task<CallResult<object>> call)
        {
            BackgroundTask bt = new BackgroundTask();
            Task c = call.ContinueWith((t) =>
            {
                if (t.IsFaulted)
                {
                    bt.CompletionSource.SetException(t.Exception);
                    return;
                }
                if (t.IsCanceled)
                {
                    bt.CompletionSource.SetCanceled();
                    return;
                }
                CallResult<object> res = t.Result;
                if (res.Exception != null)
                {
                    bt.CompletionSource.SetException(res.Exception);
                    return;
                }
                if (res.JobId != null)
                {
                    // will asynchronously set result later...
                    HandleBackgroundJob<object, object>(bt, res.JobId, bt.CompletionSource, (x) => x);
                }
                else
                {
                    bt.CompletionSource.SetResult(res.Response);
                }
            });
            return bt;
        }

        /// <summary>
        /// Request without a body object: since req is null, PerformRequestInt adds no query,
        /// header or body values of its own.
        /// </summary>
        private Task<ServerRESTConnection.CallResult<U>> PerformRequest<U>(HttpMethod method, string path, CancellationToken canncellationToken = default(CancellationToken)) where U : class
        {
            return this.PerformRequest<object, U>(method, path, null, canncellationToken);
        }

        /// <summary>
        /// Request whose reply is read with object as its type, for callers that only need the
        /// outcome.
        /// </summary>
        private Task<ServerRESTConnection.CallResult<object>> PerformRequest<T>(HttpMethod method, string path, T req, CancellationToken canncellationToken = default(CancellationToken)) where T : class
        {
            return this.PerformRequest<T, object>(method, path, req, canncellationToken);
        }

        internal Task<ServerRESTConnection.CallResult<U>> PerformRequest<T, U>(HttpMethod method, string path, T req, CancellationToken canncellationToken = default(CancellationToken)) where T : class where U : class
        {
            // A caller already on a thread-pool thread starts the request directly. Any other
            // thread hands it to Task.Run, which unwraps the returned task so the caller still
            // gets a Task of CallResult.
            if (Thread.CurrentThread.IsThreadPoolThread)
            {
                return this.PerformRequestAsync<T, U>(method, path, req, canncellationToken);
            }
            return Task.Run<ServerRESTConnection.CallResult<U>>(delegate ()
            {
                return this.PerformRequestAsync<T, U>(method, path, req, canncellationToken);
            });
        }

        private async Task<CallResult<U>> PerformRequestAsync<T, U>(HttpMethod method, string path, T req, CancellationToken canncellationToken = default(CancellationToken)) where T : class where U : class
        {
            var headers = new Dictionary<string, string>();
            // The bearer token is read once here, so every retry in the second-factor loop below
            // sends the same Authorization value.
            if (Token != null)
            {
                headers["Authorization"] = "Bearer " + Token;
            }
            // TwoFactorEventArgs receives true for the first prompt of this call and false for
            // each later one.
            bool initial = true;
            while (true)
            {
                CallResult<U> result = await PerformRequestInt<T, U>(HttpClient, method, path, headers, req, canncellationToken);
                if (result.Type == RequestResultType.SecondFactorRequired)
                {
                    var e = new TwoFactorEventArgs(initial);
                    initial = false;
                    DoTwoFactorAuthRequired(this, e);
                    // A null Cancel means no handler decided, so the SecondFactorRequired result
                    // is returned as it is. True returns it with an OperationCanceledException
                    // attached. False sends the call again with the code in the SecondFactor
                    // header, which replaces any earlier code in the shared headers dictionary.
                    if (e.Cancel.HasValue)
                    {
                        if (e.Cancel == true)
                        {
                            result.Exception = new OperationCanceledException();
                            return result;
                        }
                        headers["SecondFactor"] = e.Code;
                    }
                    else
                    {
                        return result;
                    }
                    continue;
                }
                return result;
            }
        }

        private HttpClient HttpClient { get; set; }

        /// <summary>
        /// Sends one request and reads the reply. Properties marked APIQueryValue go to the query
        /// string, APIHeaderValue ones to headers (HeaderEncode; non-strings as JSON). The body is
        /// the HttpContent itself, the Data stream of an IStreamRequest, or the request as JSON;
        /// a GET carries no body. The reply's Result* headers give the call result; its body is
        /// read for Ok and LoginError: as the raw stream when U is Stream, as the Data of an
        /// IStreamResult (whose APIHeaderValue properties come from the reply headers), or as
        /// JSON.
        /// </summary>
        private async Task<CallResult<U>> PerformRequestInt<T, U>(HttpClient client, HttpMethod method, string path, IDictionary<string, string> headers, T req, CancellationToken canncellationToken = default(CancellationToken))
            where T : class where U : class
        {
            // Each non-null APIQueryValue property is appended as name=value with the value
            // URL-encoded. UriBuilder.Query returns the query with its leading '?', which
            // Substring(1) drops before appending: with Query "?a=1", adding b=2 sets "a=1&b=2". A
            // length of 1 or less counts as no query yet.
            var cmdUri = new UriBuilder(new Uri(ConnectionUri).Append(path));
            if (req != null)
            {
                foreach (var p in req.GetType().GetProperties())
                {
                    var qValue = p.GetCustomAttribute<APIQueryValueAttribute>();
                    if (qValue == null)
                        continue;
                    var value = p.GetValue(req);
                    if (value == null)
                        continue;
                    string strValue = (p.PropertyType == typeof(string)) ? (string)value : JsonSerializer.Serialize(value, p.PropertyType, SerializerOptions);
                    if (cmdUri.Query?.Length > 1)
                        cmdUri.Query = cmdUri.Query.Substring(1) + "&" + qValue.Name + "=" + WebUtility.UrlEncode(strValue);
                    else
                        cmdUri.Query = qValue.Name + "=" + WebUtility.UrlEncode(strValue);
                }
            }

            HttpRequestMessage request = new HttpRequestMessage(method, cmdUri.Uri);
            if (headers != null)
            {
                foreach (var h in headers)
                    request.Headers.Add(h.Key, h.Value);
            }

            if (req != null)
            {
                foreach (var p in req.GetType().GetProperties())
                {
                    var hValue = p.GetCustomAttribute<APIHeaderValueAttribute>();
                    if (hValue == null)
                        continue;
                    var value = p.GetValue(req);
                    if (value == null)
                        continue;
                    if (p.PropertyType == typeof(string))
                        request.Headers.Add(hValue.Name, ((string)value).HeaderEncode());
                    else
                        request.Headers.Add(hValue.Name, JsonSerializer.Serialize(value, p.PropertyType, SerializerOptions).HeaderEncode());
                }
            }

            // These three are disposed in the finally block unless a stream result has to keep the
            // response alive.
            HttpContent content = null;
            HttpResponseMessage response = null;
            bool keepResponse = false;

            try
            {
                if (req != null && method != HttpMethod.Get)
                {
                    if (req is HttpContent c)
                    {
                        content = c;
                    }
                    else if (req is IStreamRequest sr)
                    {
                        // Stream bodies are sent as application/octet-stream with chunked transfer
                        // encoding, read through a Globals.NetworkBufferSize buffer.
                        content = new StreamContent(sr.Data, Globals.NetworkBufferSize);
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                        request.Headers.TransferEncodingChunked = true;
                    }
                    else
                    {
                        content = new JsonContent<T>(req, SerializerOptions);
                        // Request types marked APIHugePayload have their JSON body wrapped in gzip
                        // compression and sent chunked.
                        if (typeof(T).GetCustomAttribute<APIHugePayloadAttribute>() != null)
                        {
                            content = new CompressedContent(content, "gzip");
                            request.Headers.TransferEncodingChunked = true;
                        }
                    }
                    request.Content = content;
                }

                // PrepareRequest can change the finished request just before it is sent;
                // HandleResponse sees the reply as soon as its headers arrive, before any status
                // check.
                PrepareRequest?.Invoke(request);

                // ResponseHeadersRead returns once the headers are in, so a stream result can be
                // handed out before the body has been read.
                response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, canncellationToken).ConfigureAwait(false);

                HandleResponse?.Invoke(response);

                // 400 Bad Request still carries the result in the Result* headers; any other HTTP
                // failure is reported with its status code.
                if (response.StatusCode != HttpStatusCode.BadRequest)
                {
                    try
                    {
                        response.EnsureSuccessStatusCode();
                    }
                    catch (HttpRequestException hre)
                    {
                        throw new HttpStatusException(response.StatusCode, hre);
                    }
                }

                // The Result* headers decide the outcome. For LoginError the result already
                // carries an exception, yet the body is still read below, so the caller gets both.
                CallResult<U> rv = HandleServerResult<U>(response);

                if (rv.Type == RequestResultType.Ok || rv.Type == RequestResultType.LoginError)
                {
                    if (typeof(U) == typeof(Stream))
                    {
                        rv.Response = (U)(object)await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                        // The caller now owns the stream; keepResponse stops the finally block
                        // from disposing the response, request and content, so the stream stays
                        // readable.
                        keepResponse = true;
                    }
                    else if (typeof(IStreamResult).IsAssignableFrom(typeof(U)))
                    {
                        // U needs a public parameterless constructor for Activator.CreateInstance.
                        // Header values are decoded with HeaderDecode; strings are stored as they
                        // are and other types are read as JSON. A missing header leaves its
                        // property at its default.
                        var sres = (IStreamResult)Activator.CreateInstance(typeof(U));
                        foreach (var p in typeof(U).GetProperties())
                        {
                            var hValue = p.GetCustomAttribute<APIHeaderValueAttribute>();
                            if (hValue == null || !response.Headers.TryGetValues(hValue.Name, out var values))
                                continue;
                            var value = RESTUtil.HeaderDecode(values.First());
                            p.SetValue(sres, p.PropertyType == typeof(string) ? value : JsonSerializer.Deserialize(value, p.PropertyType, SerializerOptions));
                        }
                        sres.Data = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                        rv.Response = (U)sres;
                        keepResponse = true;
                    }
                    else
                    {
                        var resStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // An empty or whitespace body leaves Response at its default, so an Ok
                        // result can arrive with a null response.
                        if (!string.IsNullOrWhiteSpace(resStr))
                            rv.Response = JsonSerializer.Deserialize<U>(resStr, SerializerOptions);
                    }
                }

                return rv;
            }
            finally
            {
                if (!keepResponse)
                {
                    response?.Dispose();
                    request?.Dispose();
                    content?.Dispose();
                }
            }
        }

        /// <summary>
        /// Optional hooks applied to every request that PerformRequestInt sends; each is invoked
        /// only when set.
        /// </summary>
        public Action<HttpRequestMessage> PrepareRequest { get; set; }
        public Action<HttpResponseMessage> HandleResponse { get; set; }

        /// <summary>
        /// Builds a call result from a RequestResultMessage received over the background-job
        /// socket. If the type name does not match T, the result becomes InvalidData with code
        /// -9901. A matching name whose Result is not a JsonElement becomes InvalidData with code
        /// -9902. Any type other than Ok, including failures reported by the server, gets a
        /// ServerRESTException attached.
        /// </summary>
        private CallResult<T> HandleServerResult<T>(RequestResultMessage res)
        {
            CallResult<T> callResult = default(CallResult<T>);
            callResult.Type = res.Type;
            callResult.Code = res.Code;
            callResult.CallId = res.CallId;
            callResult.Message = res.Message;
            // Only the short type name is compared, for example "String" for T = string, so any
            // type of that name matches regardless of its namespace.
            if (res.ResultType != typeof(T).Name)
            {
                callResult.Type = RequestResultType.InvalidData;
                callResult.Code = -9901;
            }
            else if (res.Result is JsonElement element)
            {
                callResult.Response = JsonSerializer.Deserialize<T>(element.GetRawText(), SerializerOptions);
            }
            else
            {
                callResult.Type = RequestResultType.InvalidData;
                callResult.Code = -9902;
            }
            if (callResult.Type == RequestResultType.Ok)
            {
                return callResult;
            }
            callResult.Exception = new ServerRESTException(callResult.Type, callResult.Code, callResult.Message, callResult.CallId, this);
            return callResult;
        }

        /// <summary>
        /// Reads the call outcome from the reply headers only; the body is left to the caller.
        /// Every field starts at Failed, 0 or null, so a missing header leaves that starting value.
        /// </summary>
        private CallResult<T> HandleServerResult<T>(HttpResponseMessage res)
        {
            RequestResultType requestResultType = RequestResultType.Failed;
            int resultCode = 0;
            uint callId = 0U;
            string error = null;
            CallResult<T> callResult;
            callResult = default(CallResult<T>);

            callResult.Type = RequestResultType.Failed;
            callResult.Code = 0;
            callResult.CallId = 0U;
            callResult.JobId = null;
            callResult.Message = null;
            // --------------------------------------------------------------------------
            // REQUEST-RESULT-TYPE
            // --------------------------------------------------------------------------
            if (!res.Headers.Contains("ResultType") || !Enum.TryParse<RequestResultType>(res.Headers.GetValues("ResultType").First<string>(), out requestResultType))
            {
                // Without a parseable ResultType header the reply cannot be classified. It fails
                // with an InternalError DMSException with code -100, and no other header is read.
                // Enum.TryParse accepts both member names and numeric strings.
                callResult.Exception = new DMSException(MelnoTec.DMS.Connection.Types.RequestResultType.InternalError, -100, null, this, null);
                return callResult;
            }

 
            callResult.Type = requestResultType;

            // --------------------------------------------------------------------------
            // ERROR-MESSAGE
            // --------------------------------------------------------------------------
            if (res.Headers.Contains("ResultMessage"))
            {
                error = RESTUtil.HeaderDecode(res.Headers.GetValues("ResultMessage").First<string>());
            }
            callResult.Message = error;
            // --------------------------------------------------------------------------
            // ERROR-CODE
            // --------------------------------------------------------------------------
            if (res.Headers.Contains("ResultCode"))
            {
                // A code or call id that does not parse stays 0; the TryParse return values are
                // not checked.
                int.TryParse(res.Headers.GetValues("ResultCode").First<string>(), out resultCode);
            }
            callResult.Code = resultCode;
            // --------------------------------------------------------------------------
            // ERROR-CALLID
            // --------------------------------------------------------------------------
            if (res.Headers.Contains("ResultCallID"))
            {
                uint.TryParse(res.Headers.GetValues("ResultCallID").First<string>(), out callId);
            }
            callResult.CallId = callId;
            // --------------------------------------------------------------------------
            // ERROR-JOBID (BackgroundTasks)
            // --------------------------------------------------------------------------
            if (res.Headers.Contains("ResultJobID"))
            {
                // A job id marks the reply as a background job, and PerformBackgroundRequest then
                // follows the job over the WebSocket instead of using the reply body.
                callResult.JobId = res.Headers.GetValues("ResultJobID").First<string>();
            }
            // --------------------------------------------------------------------------
            // LOGIN-CHALLENGE
            // --------------------------------------------------------------------------
            if (res.Headers.Contains("LoginChallenge"))
            {
                // A challenge that is not valid base64 is logged and left unset, and the call
                // carries on.
                try
                {
                    callResult.Challenge = Convert.FromBase64String(res.Headers.GetValues("LoginChallenge").First<string>());
                }
                catch (Exception ex)
                {
                    MelnoTec.Common.Logging.WriteException(ex);
                }
            }

            // --------------------------------------------------------------------------
            // VERARBEITUNG
            // --------------------------------------------------------------------------
            switch (requestResultType)
            {
                case RequestResultType.Ok:

                    return callResult;


                case RequestResultType.NotAuthenticated:

                    // NotAuthenticated counts as a lost session. PerformSessionLost runs with
                    // reauth true, so no Disconnect is sent and a reconnect is requested once the
                    // session state is cleared.
                    this.PerformSessionLost(true, null);
                    callResult.Exception = new DMSSessionLostException("Serverauthentifizierung fehlgeschlagen.");
                    return callResult;

                default:
                    // Every other type, LoginError included, is reported through a
                    // ServerRESTException carrying the type, code, message and call id.
                    callResult.Exception = new ServerRESTException(requestResultType, resultCode, error, callId, this);
                    return callResult;
            }
        }

        /// <summary>
        /// Clears the session and informs listeners. A connection without session ownership only
        /// marks itself as having no session and stops the notification task, with no events,
        /// Disconnect or reconnect. Otherwise the work is queued to the thread pool after
        /// m_performingSessionLost is set, and calls made while that flag is set do nothing.
        /// </summary>
        internal void PerformSessionLost(bool reauth, string message)
        {
            if (this.NoSessionOwner)
            {
                this.HasSession = false;
                if (this.m_notificationTask != null)
                {
                    this.m_cancellationToken.Cancel();
                    this.m_notificationTask = null;
                }
                return;
            }
            if (!this.m_performingSessionLost)
            {
                WaitCallback callBack = delegate (object x)
                {
                    bool hadSession = false;
                    // The session state is cleared while holding m_syncSemaphore; the SessionLost
                    // and reconnect events are raised after Release, outside the semaphore.
                    this.m_syncSemaphore.Wait();
                    try
                    {
                        if (this.m_notificationTask != null)
                        {
                            this.m_cancellationToken.Cancel();
                            this.m_notificationTask = null;
                        }
                        // Without reauth, as on the KillSession path, a Disconnect request is
                        // started in the background; it is not awaited and its outcome is ignored.
                        if (!reauth)
                        {
                            try
                            {
                                Task.Run(delegate ()
                                {
                                    return this.PerformRequest<object>(HttpMethod.Get, "server/Disconnect", CancellationToken.None);
                                });
                            }
                            catch
                            {
                            }
                        }
                        // hadSession is read before clearing, so SessionLost fires only when a
                        // session was actually held. m_needsLogin is set so that the next use logs
                        // in again.
                        hadSession = this.HasSession;
                        this.HasSession = false;
                        this.m_needsLogin = true;
                        this.m_sessionId = "";
                        Token = null;
                        MelnoTec.Common.Logging.WriteInfo("Session lost: " + this.Uri, Array.Empty<object>());
                    }
                    finally
                    {
                        this.m_syncSemaphore.Release();
                    }
                    if (hadSession)
                    {
                        base.DoSessionLost(this, new SessionLostEventArgs(false, message));
                    }
                    // On the reauth path the base class is asked to reconnect whether or not a
                    // session was held.
                    if (reauth)
                    {
                        base.DoPerformReconnect(this);
                    }
                };
                this.m_syncSemaphore.Wait();
                this.m_performingSessionLost = true;
                this.m_syncSemaphore.Release();
                ThreadPool.QueueUserWorkItem(callBack);
            }
        }

        /// <summary>
        /// The setter acts only on a real change: becoming true stamps m_lastNotificationFetch, and
        /// every change raises ConnectionStatusChanged.
        /// </summary>
        private bool HasSession
        {
            get
            {
                return this.m_hasSession;
            }
            set
            {
                if (this.m_hasSession != value)
                {
                    if (value)
                    {
                        this.m_lastNotificationFetch = DateTime.Now;
                    }
                    this.m_hasSession = value;
                    base.DoConnectionStatusChanged(this);
                }
            }
        }

        /// <summary>
        /// Follows a server background job over a WebSocket and settles completionSource from its
        /// messages. Output, progress and halt messages go to bt, an error message fails the task,
        /// and a result or finish message completes it. Every completion uses a TrySet method, so
        /// only the first one counts; later ones, such as the closing "WebSocket closed." failure,
        /// change nothing.
        /// </summary>
        private async Task HandleBackgroundJob<T, U>(BackgroundTaskBase bt, string jobId, TaskCompletionSource<T> completionSource, Func<U, T> convert, CancellationToken cancellationToken = default(CancellationToken))
        {
            ClientWebSocket webSocket = new ClientWebSocket();
            try
            {
                // The socket path joins the URL-encoded session id and job id; https becomes wss
                // and any other scheme becomes ws.
                UriBuilder builder = new UriBuilder(new Uri(ConnectionUri).Append("dms/core/socket/" + WebUtility.UrlEncode(m_sessionId) + "/" + WebUtility.UrlEncode(jobId)));
                if (builder.Scheme == "https")
                {
                    builder.Scheme = "wss";
                }
                else
                {
                    builder.Scheme = "ws";
                }
                await webSocket.ConnectAsync(builder.Uri, cancellationToken);
                // One 8192-byte receive buffer is reused. Frames are gathered in a MemoryStream
                // until EndOfMessage, so a message longer than the buffer is still read whole.
                ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[8192]);
                while (webSocket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult receiveResult = null;
                    using (var ms = new MemoryStream())
                    {
                        do
                        {
                            receiveResult = await webSocket.ReceiveAsync(buffer, cancellationToken);
                            // A Close frame ends the read. Because it is not Text it is not
                            // parsed, and the outer loop exits once the socket leaves the Open
                            // state.
                            if (receiveResult.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                            {
                                break;
                            }
                            ms.Write(buffer.Array, buffer.Offset, receiveResult.Count);
                        }
                        while (!receiveResult.EndOfMessage);
                        ms.Seek(0, SeekOrigin.Begin);

                        // Only text messages are parsed; binary messages are read and then
                        // dropped.
                        if (receiveResult.MessageType == System.Net.WebSockets.WebSocketMessageType.Text)
                        {
                            var message = await JsonSerializer.DeserializeAsync<WebSocketMessage>(ms, SerializerOptions);
                            switch (message.Type)
                            {
                                case "Ping":
                                    // The pong goes out on its own task, so the receive loop keeps reading.
                                    _ = Task.Run(async () =>
                                    {
                                        var pong = new WebSocketMessage<object>();
                                        pong.Type = "Pong";
                                        await webSocket.SendAsync(pong.Serialize(), System.Net.WebSockets.WebSocketMessageType.Text, true, cancellationToken);
                                    });
                                    break;
                                case Globals.BgJobOutputMessage:
                                    var output = message.GetData<Dictionary<string, string>>();
                                    // The error flag goes through UtilityFunctions.ToBool, and the
                                    // full dictionary is passed on together with the output text
                                    // and the flag.
                                    bt.OnOutput(GetValueOrEmpty<T, U>(output, "output"), UtilityFunctions.ToBool(GetValueOrEmpty<T, U>(output, "error")), output);
                                    break;
                                case Globals.BgJobProgressMessage:
                                    var progress = message.GetData<Dictionary<string, string>>();
                                    // Progress is parsed with the invariant culture, so "0.5"
                                    // reads as 0.5 on any locale. A value that does not parse
                                    // drops the message without calling OnProgress.
                                    if (double.TryParse(GetValueOrEmpty<T, U>(progress, "progress"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double dProgress))
                                        bt.OnProgress(dProgress, GetValueOrEmpty<T, U>(progress, "action"), progress);
                                    break;
                                case Globals.BgJobHaltMessage:
                                    // The halt handler may wait for the user, so it runs off the receive loop. A handler
                                    // answering null, or no handler, cancels the job; any dictionary resumes it.
                                    _ = Task.Run(async () =>
                                    {
                                        var data = message.GetData<Dictionary<string, string>>();
                                        var haltTask = bt.HaltHandler?.Invoke(data);
                                        var relMsg = new WebSocketMessage<Dictionary<string, string>>();
                                        relMsg.Data = haltTask != null ? await haltTask : null;
                                        relMsg.Type = (relMsg.Data == null) ? Globals.BgJobCancelMessage : Globals.BgJobResumeMessage;
                                        await webSocket.SendAsync(relMsg.Serialize(), System.Net.WebSockets.WebSocketMessageType.Text, true, cancellationToken);
                                    });
                                    break;
                                case Globals.BgJobErrorMessage:
                                    {
                                        var error = message.GetData<Dictionary<string, string>>();
                                        // The type defaults to Failed when missing or not numeric; a missing code is 0.
                                        var errorType = RequestResultType.Failed;
                                        if (int.TryParse(GetValueOrEmpty<T, U>(error, "type"), out int eType))
                                            errorType = (RequestResultType)eType;
                                        int.TryParse(GetValueOrEmpty<T, U>(error, "code"), out int eCode);
                                        completionSource.TrySetException(new ServerRESTException(errorType, eCode, GetValueOrEmpty<T, U>(error, "message"), 0, this));
                                        _ = webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", cancellationToken);
                                    }
                                    break;
                                case Globals.BgJobFinishMessage:
                                    // A finish without a RequestResultMessage before it completes with default(T); an
                                    // earlier result stays in place.
                                    completionSource.TrySetResult(default(T));
                                    _ = webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", cancellationToken);
                                    break;
                                case "RequestResultMessage":
                                    {
                                        // The result is checked against U and converted to T only
                                        // when no exception is attached. A later finish message
                                        // then finds the task already completed and changes
                                        // nothing.
                                        var cr = HandleServerResult<U>(message.GetData<RequestResultMessage>());
                                        if (cr.Exception != null)
                                            completionSource.TrySetException(cr.Exception);
                                        else
                                            completionSource.TrySetResult(convert(cr.Response));
                                    }
                                    break;
                                case Globals.BgJobStartMessage:
                                case "Pong":
                                    // Ignore
                                    break;
                                default:
                                    Logging.WriteError("Ignoring invalid message '" + message.Type + "'.");
                                    break;
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation during the connect, receive or send awaits cancels the task instead
                // of failing it.
                completionSource.TrySetCanceled();
                return;
            }
            catch (OperationCanceledException)
            {
                completionSource.TrySetCanceled();
                return;
            }
            catch (Exception o)
            {
                // Any other error, such as a failed connect or a malformed message, is logged and
                // fails the task.
                Logging.WriteException(o);
                completionSource.TrySetException(o);
                return;
            }
            finally
            {
                try
                {
                    // The socket is closed here only while it is still open; errors on closing are
                    // swallowed so they cannot replace the outcome already set.
                    if (webSocket.State == WebSocketState.Open)
                    {
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    };
                }
                catch { }
            }
            // Reached after the socket ends without an exception; this fails the task only if no
            // earlier message completed it.
            completionSource.TrySetException(new ServerRESTException(RequestResultType.Failed, -9900, "WebSocket closed.", 0, this));
        }

        /// <summary>
        /// Routes a server notification to its matching event; notification types not listed here
        /// are ignored.
        /// </summary>
        private void DispatchNotification(Notification n)
        {
            switch (n.Type)
            {
                case NotificationType.KillClient:
                    this.PerformApplicationKill(n);
                    return;
                case NotificationType.KillSession:
                    {
                        var d = n.Values.ToDictionary(v => v.Key, v => v.Value);
                        // KillSession passes reauth false, so PerformSessionLost sends Disconnect
                        // and requests no reconnect. The optional "message" value is passed on to
                        // the SessionLost event.
                        this.PerformSessionLost(false, d.ContainsKey("message") ? d["message"] : null);
                        return;
                    }
                case NotificationType.DiskQuotaInformation:
                    {
                        var d = n.Values.ToDictionary(v => v.Key, v => v.Value);

                        this.OnDiskQuotaInformation(this, new DMSDiskQuotaNotificationArgs(d));
                        return;
                    }
                case NotificationType.ServerInformation:
                    {
                        var d = n.Values.ToDictionary(v => v.Key, v => v.Value);

                        // A ServerInformation notification without a "message" value raises no
                        // event.
                        if (d.ContainsKey("message"))
                        {
                            this.DoDMSInformation(this, new DMSStringEventArgs(d["message"]));
                        }
                        return;
                    }
                case NotificationType.ServerConfigurationChanged:
                    this.DoServerConfigurationChanged(this);
                    return;
                case NotificationType.Custom:
                    {
                        n.Values.TryGetValue("__source", out var source);
                        n.Values.TryGetValue("__name", out var name);
                        // The "__source" and "__name" entries become the event's source and name
                        // and are removed from the values passed on; a missing entry leaves its
                        // variable at its default.
                        var d = n.Values.Where(kvp => kvp.Key != "__source" && kvp.Key != "__name").ToDictionary(v => v.Key, v => v.Value);

                        this.DoCustomNotification(this, new CustomNotificationEventArgs(source, name, d));
                        return;
                    }
                case NotificationType.DashboardChanged:
                    this.DoDashboardChanged(this);
                    return;
                case NotificationType.MailConfigurationChanged:
                    this.DoMailConfigurationChanged(this);
                    return;
            }
        }
    }
}
