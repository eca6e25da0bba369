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

namespace MelnoTec.DMS.Connection.REST
{
    public partial class ServerRESTConnection : DMSConnection, IServerConnection
    {
        private DateTime m_lastNotificationFetch;
        private bool m_hasSession = false;
        private const uint MinServerAPI = 41;
        private const uint MaxServerAPI = 45;
        private string m_username;
        private ServerLoginFeatures m_loginFeatures;
        private string m_sessionId;
        private string m_srvVersion;
        private string m_loginname;
        private string m_userDisplayname;
        private uint m_srvAPI;
        private bool m_connLogin;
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

        private BackgroundTask<T> PerformBackgroundRequest<T, U>(Task<CallResult<U>> call, Func<U, T> convert)
        {
            BackgroundTask<T> bt = new BackgroundTask<T>();
            // Each PerformBackgroundRequest overload is completed by this continuation. A fault, a
            // cancellation or an exception in the call result is passed on to the background task.
            // A job id hands completion over to the job socket. Otherwise the response, converted
            // where a converter is given, becomes the result.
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
                // HandleBackgroundJob is not awaited here. It completes the task later from the
                // socket messages.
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

        private Task<ServerRESTConnection.CallResult<U>> PerformRequest<U>(HttpMethod method, string path, CancellationToken canncellationToken = default(CancellationToken)) where U : class
        {
            return this.PerformRequest<object, U>(method, path, null, canncellationToken);
        }

        private Task<ServerRESTConnection.CallResult<object>> PerformRequest<T>(HttpMethod method, string path, T req, CancellationToken canncellationToken = default(CancellationToken)) where T : class
        {
            return this.PerformRequest<T, object>(method, path, req, canncellationToken);
        }

        internal Task<ServerRESTConnection.CallResult<U>> PerformRequest<T, U>(HttpMethod method, string path, T req, CancellationToken canncellationToken = default(CancellationToken)) where T : class where U : class
        {
            // On a thread-pool thread the async path is started directly. On any other thread it
            // runs through Task.Run, so the awaits inside never resume on the caller's
            // synchronization context, which could deadlock a caller that blocks on the result.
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
            if (Token != null)
            {
                headers["Authorization"] = "Bearer " + Token;
            }
            // The handler learns whether this is the first prompt or a repeat after a code was
            // rejected. Each retry sends the code most recently entered in the SecondFactor
            // header.
            bool initial = true;
            while (true)
            {
                CallResult<U> result = await PerformRequestInt<T, U>(HttpClient, method, path, headers, req, canncellationToken);
                if (result.Type == RequestResultType.SecondFactorRequired)
                {
                    var e = new TwoFactorEventArgs(initial);
                    initial = false;
                    DoTwoFactorAuthRequired(this, e);
                    // A null Cancel means the handler did not answer. The second-factor result is
                    // then returned unchanged, with no exception attached here.
                    if (e.Cancel.HasValue)
                    {
                        if (e.Cancel == true)
                        {
                            result.Exception = new OperationCanceledException();
                            return result;
                        }
                        // The loop repeats the request for as long as the server asks for a second
                        // factor and the handler supplies a code. Only a cancel or a missing
                        // answer ends it.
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

        public Action<HttpRequestMessage> PrepareRequest { get; set; }
        public Action<HttpResponseMessage> HandleResponse { get; set; }

        private CallResult<T> HandleServerResult<T>(RequestResultMessage res)
        {
            CallResult<T> callResult = default(CallResult<T>);
            callResult.Type = res.Type;
            callResult.Code = res.Code;
            callResult.CallId = res.CallId;
            callResult.Message = res.Message;
            // The server names the type of the payload. If that name differs from the simple name
            // of T, the result is marked invalid with code -9901. A payload that is not a
            // JsonElement is marked invalid with -9902.
            if (res.ResultType != typeof(T).Name)
            {
                callResult.Type = RequestResultType.InvalidData;
                callResult.Code = -9901;
            }
            else if (res.Result is JsonElement element)
            {
                callResult.Response = JsonSerializer.Deserialize<T>(element.GetRawText());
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
            // Every type other than Ok is given an exception, including those made invalid by the
            // checks above.
            callResult.Exception = new ServerRESTException(callResult.Type, callResult.Code, callResult.Message, callResult.CallId, this);
            return callResult;
        }

        private CallResult<T> HandleServerResult<T>(HttpResponseMessage res)
        {
            RequestResultType requestResultType = RequestResultType.Failed;
            int result = 0;
            uint num = 0U;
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
                // A missing or unparseable ResultCode stays 0. The same applies to ResultCallID.
                int.TryParse(res.Headers.GetValues("ResultCode").First<string>(), out result);
            }
            callResult.Code = result;
            // --------------------------------------------------------------------------
            // ERROR-CALLID
            // --------------------------------------------------------------------------
            if (res.Headers.Contains("ResultCallID"))
            {
                uint.TryParse(res.Headers.GetValues("ResultCallID").First<string>(), out num);
            }
            callResult.CallId = num;
            // --------------------------------------------------------------------------
            // ERROR-JOBID (BackgroundTasks)
            // --------------------------------------------------------------------------
            if (res.Headers.Contains("ResultJobID"))
            {
                callResult.JobId = res.Headers.GetValues("ResultJobID").First<string>();
            }
            // --------------------------------------------------------------------------
            // LOGIN-CHALLENGE
            // --------------------------------------------------------------------------
            if (res.Headers.Contains("LoginChallenge"))
            {
                // A challenge that is not valid Base64 is only logged. The call result is still
                // processed without a challenge.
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

                    // A NotAuthenticated answer starts session-lost handling with reauth set,
                    // which disconnects nothing on the server but triggers a reconnect.
                    this.PerformSessionLost(true, null);
                    callResult.Exception = new DMSSessionLostException("Serverauthentifizierung fehlgeschlagen.");
                    return callResult;

                default:
                    callResult.Exception = new ServerRESTException(requestResultType, result, error, num, this);
                    return callResult;
            }
        }

        internal void PerformSessionLost(bool reauth, string message)
        {
            // A connection that does not own the session only drops its local state and stops
            // notifications. It raises no session-lost event, sends no disconnect and does not
            // reconnect.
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
            // The flag keeps several failing calls from queueing duplicate session-lost work. It
            // is set under the semaphore before the work item is queued.
            if (!this.m_performingSessionLost)
            {
                WaitCallback callBack = delegate (object x)
                {
                    bool flag = false;
                    this.m_syncSemaphore.Wait();
                    try
                    {
                        if (this.m_notificationTask != null)
                        {
                            this.m_cancellationToken.Cancel();
                            this.m_notificationTask = null;
                        }
                        // A server logout is sent only when the session was ended without reauth.
                        // The request is started without being awaited, so its outcome is ignored.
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
                        // The session-lost event is raised only if a session existed before. Both
                        // events are raised after the semaphore has been released, so handlers may
                        // take the semaphore again without deadlocking.
                        flag = this.HasSession;
                        this.HasSession = false;
                        this.m_needsLogin = true;
                        this.m_sessionId = "";
                        base.Token = null;
                        MelnoTec.Common.Logging.WriteInfo("Session lost: " + this.Uri, Array.Empty<object>());
                    }
                    finally
                    {
                        this.m_syncSemaphore.Release();
                    }
                    if (flag)
                    {
                        base.DoSessionLost(this, new SessionLostEventArgs(false, message));
                    }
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

        private bool HasSession
        {
            get
            {
                return this.m_hasSession;
            }
            set
            {
                // The change event fires only on a real transition. Gaining a session restarts the
                // time of the last notification fetch.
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

        private async Task HandleBackgroundJob<T, U>(BackgroundTaskBase bt, string jobId, TaskCompletionSource<T> completionSource, Func<U, T> convert, CancellationToken cancellationToken = default(CancellationToken))
        {
            ClientWebSocket webSocket = new ClientWebSocket();
            try
            {
                // The socket path carries the session id and job id, each URL-encoded, and the
                // scheme is switched to wss for https and to ws for anything else, so the job
                // stream uses the same transport security as the web API.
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
                ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[8192]);
                while (webSocket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult receiveResult = null;
                    using (var ms = new MemoryStream())
                    {
                        // A single message can span several receives into the 8192-byte buffer.
                        // The chunks are collected in the stream until EndOfMessage is set, so
                        // messages of any size are parsed as a whole.
                        do
                        {
                            receiveResult = await webSocket.ReceiveAsync(buffer, cancellationToken);
                            // A Close frame stops the collection early. The message type is then
                            // not Text, so nothing is parsed, and the outer loop ends once the
                            // socket state leaves Open.
                            if (receiveResult.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                            {
                                break;
                            }
                            ms.Write(buffer.Array, buffer.Offset, receiveResult.Count);
                        }
                        while (!receiveResult.EndOfMessage);
                        ms.Seek(0, SeekOrigin.Begin);

                        if (receiveResult.MessageType == System.Net.WebSockets.WebSocketMessageType.Text)
                        {
                            var message = await JsonSerializer.DeserializeAsync<ServerRESTConnection.WebSocketMessage>(ms, SerializerOptions);
                            switch (message.Type)
                            {
                                case ServerRESTConnection.WebSocketMessageType.Ping:
                                    // ignore
                                    break;
                                case ServerRESTConnection.WebSocketMessageType.Log:
                                    switch (message.LogType)
                                    {
                                        case "info":
                                            MelnoTec.Common.Logging.WriteInfo(message.Text);
                                            break;
                                        case "warning":
                                            MelnoTec.Common.Logging.WriteWarning(message.Text);
                                            break;
                                        case "error":
                                            MelnoTec.Common.Logging.WriteError(message.Text);
                                            break;
                                        default:
                                            Console.WriteLine($"Unknown log type: {message.LogType}");
                                            break;
                                    }
                                    break;
                                case ServerRESTConnection.WebSocketMessageType.Progress:
                                    bt.TotalWorkingSteps = message.Progress.Total;
                                    bt.WorkingStep = message.Progress.Step;
                                    bt.DoWorkingChanged(bt, EventArgs.Empty);
                                    break;
                                case ServerRESTConnection.WebSocketMessageType.Result: 
                                    {
                                        var res = message.Result;
                                        // The server names the result type, and it must match the
                                        // simple name of U exactly. A mismatch throws, and the
                                        // general catch below turns that into a fault of the task.
                                        if (res.ResultType != typeof(U).Name)
                                        {
                                            throw new Exception($"Result has incompatible type. Expected: {typeof(U).Name} - Got: {res.ResultType}");
                                        }
                                        var data = res.Result;
                                        // If the payload is not a JsonElement, no result is set
                                        // here and the loop keeps reading. The task then ends only
                                        // through a later message, a close or an error.
                                        if (data is JsonElement)
                                        {
                                            var j = ((JsonElement)data).GetRawText();

                                            var result = JsonSerializer.Deserialize<U>(j);

                                            // SetResult throws if the task was already completed.
                                            // A second Result message therefore lands in the
                                            // general catch, which logs it and leaves the first
                                            // result in place.
                                            completionSource.SetResult(convert(result));
                                        }
                                    }
                                    break;
                                case ServerRESTConnection.WebSocketMessageType.Exception:
                                    {
                                        var res = message.Exception;
                                        completionSource.TrySetException(new ServerRESTException(res.Type, res.Code, res.Message, 0, this));
                                        return;
                                    }
                                default:
                                    Console.WriteLine($"Received unknown message type: {message.Type} - {message.Text}");
                                    break;
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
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
                Logging.WriteException(o);
                completionSource.TrySetException(o);
                return;
            }
            finally
            {
                try
                {
                    // The socket is closed only while it is still Open. Any failure during close
                    // is swallowed so that cleanup never replaces the outcome that was already
                    // set.
                    if (webSocket.State == WebSocketState.Open)
                    {
                        await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    };
                }
                catch { }
            }
            // This point is reached only when the socket leaves the Open state without an
            // Exception message and without an error. If a Result was already delivered,
            // TrySetException does nothing, so a normal close after a result never overrides it.
            completionSource.TrySetException(new ServerRESTException(RequestResultType.Failed, -9900, "WebSocket closed.", 0, this));
        }

        private void DispatchNotification(Notification n)
        {
            switch (n.Type)
            {
                case NotificationType.KillClient:
                    this.PerformApplicationKill(n);
                    return;
                case NotificationType.KillSession:
                    {
                        // ToDictionary throws if a key appears twice in the notification values.
                        var d = n.Values.ToDictionary(v => v.Key, v => v.Value);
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
                        // The __source and __name keys are taken out as separate fields and
                        // removed from the values passed on. Either one is null if it is missing.
                        n.Values.TryGetValue("__source", out var source);
                        n.Values.TryGetValue("__name", out var name);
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
