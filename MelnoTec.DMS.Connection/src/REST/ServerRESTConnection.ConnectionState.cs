/*
 * Client side of a REST server connection: process-wide HTTP and JSON defaults, identity and URI
 * fields, challenge-response login backed by stored device keys, authentication checks that can
 * queue a background reconnect, a live notification channel, dashboard OData queries and session
 * setup. Notifications run as two cooperating loops. ProcessNotifications receives WebSocket
 * frames into m_messages and signals m_messageEvent; HandleMessages drains the queue, batches
 * notifications and raises status changes. m_lastNotificationFetch, stamped on each received text
 * frame, is what Status reads to grade the connection. SetSessionInternal installs a session,
 * fetches server information and can restart both loops under a fresh cancellation source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using System.Drawing.Imaging;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Threading.Timer;
using Microsoft.OData.Client;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Validation;
using System.Net;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using MelnoTec.DMS.Connection.ServerV2;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Policy;
using Microsoft.OData;
using LoginResultType = MelnoTec.DMS.Connection.Types.LoginResultType;
using Notification = MelnoTec.DMS.Connection.ServerV2.Notification;


namespace MelnoTec.DMS.Connection.REST
{
    public partial class ServerRESTConnection : DMSConnection, IServerConnection
    {
        #region Server client stuff

        /// <summary>
        /// Shared by the WebSocket message parsing in ProcessNotifications. Naming is camelCase on
        /// the wire, trailing commas are tolerated and TimeSpan values go through a string
        /// converter. 524288 bytes is a 512 KiB buffer.
        /// </summary>
        public static JsonSerializerOptions SerializerOptions { get; } = new JsonSerializerOptions()
        {
            AllowTrailingCommas = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultBufferSize = 524288,
            Converters = { new TimeSpanToStringConverter() }
        };

        /// <summary>
        /// Runs once per process before the type is first used. ServicePointManager settings are
        /// process-wide, so they also affect other HttpWebRequest-based traffic, such as the OData
        /// requests built in GetDashboardInternal.
        /// </summary>
        static ServerRESTConnection()
        {
            // Allows at most 16 concurrent connections per endpoint for ServicePointManager-based
            // requests.
            ServicePointManager.DefaultConnectionLimit = 16;
            // Request bodies are sent at once, without first waiting for a 100-Continue reply.
            ServicePointManager.Expect100Continue = false;
            // This is an assignment, not a flag OR, so TLS 1.2 is the only protocol enabled for
            // ServicePointManager-based requests.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Cleared by SetSessionInternal, so no entries survive into a newly installed session.
        /// </summary>
        private Dictionary<string, int> m_activeLocks = new Dictionary<string, int>();

        /// <summary>
        /// Cancels the current notification loops. SetSessionInternal cancels this source and
        /// replaces it before starting a new ProcessNotifications task.
        /// </summary>
        private CancellationTokenSource m_cancellationToken = new CancellationTokenSource();

        /// <summary>
        /// ProcessNotifications enqueues parsed messages here, and HandleMessages dequeues them on
        /// another task.
        /// </summary>
        private ConcurrentQueue<WebSocketMessage> m_messages = new ConcurrentQueue<WebSocketMessage>();

        /// <summary>
        /// Created already signalled, so the first wait in HandleMessages returns at once and the
        /// status check runs immediately.
        /// </summary>
        private AsyncManualResetEvent m_messageEvent = new AsyncManualResetEvent(true);

        /// <summary>
        /// Read by both OData resolvers. Each type may appear under only one key, because
        /// ResolveNameFromType uses Single.
        /// </summary>
        public Dictionary<string, Type> TypeMapping { get; set; } = new Dictionary<string, Type>()
        {
            { "ServerDashboardEntry",  typeof(ServerDashboardEntry) }
        };

        /// <summary>
        /// Starts true, so IsAuthenticated queues no reconnect while it stays true. IsAuthenticated
        /// sets it back to true whenever it queues one, which stops repeated calls from queuing
        /// duplicates.
        /// </summary>
        private bool m_performingSessionLost = true;

        private string m_serverUserId = "";

        private string m_clientName = "";

        private string m_name = "";

        private string m_uri = "";

        /// <summary>
        /// A one-slot semaphore that lets only one IsAuthenticated check run at a time.
        /// </summary>
        private SemaphoreSlim m_syncSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Cleared by SetSessionInternal. IsAuthenticated returns the inverse of this flag.
        /// </summary>
        private bool m_needsLogin = true;

        /// <summary>
        /// Each entry pairs a job message with the local time it was dequeued. HandleMessages
        /// appends under a lock on this list, so any reader must lock the same object.
        /// </summary>
        private LinkedList<Tuple<JobNotificationMessage, DateTime>> m_jobMessages = new LinkedList<Tuple<JobNotificationMessage, DateTime>>();

        public ServerRESTConnection(string name, string uri, string appId, string apiKey = null, Types.LanguageSettings languageSettings = null, string connectionId = null)
            : base(appId, apiKey)
        {
            // The platform handler is wrapped in TimeoutHandler before the shared HttpClient is
            // built on it.
            var httpHandler = ServerConnection.GetHttpMessageHandler();
            HttpClient = new HttpClient(new MelveVo.TimeoutHandler(httpHandler));
            // Disables HttpClient's built-in timeout; any per-request time limit has to come from
            // the handler chain.
            HttpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            HttpClient.DefaultRequestHeaders.Add("User-Agent", "MelnoTec.DMS " + DMSConnection.LibraryVersion);

            if (uri.EndsWith("/"))
                uri = uri.Substring(0, uri.Length - 1);

            m_uri = uri;
            m_name = name;
            m_LanguageSettings = languageSettings;

            // m_serverId is overridden only by a non-empty connectionId. It forms part of the
            // challenge-response key name.
            if (!string.IsNullOrEmpty(connectionId))
                m_serverId = connectionId;
        }

        /// <summary>
        /// After the base disposes, the client is disposed and nulled. A second Dispose call finds
        /// null and does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            HttpClient?.Dispose();
            HttpClient = null;
        }

        #endregion

        #region Connection parameters

        public string ConnectionUri
        {
            get
            {
                // An empty or null override falls back to the constructor URI, so setting ""
                // restores the default.
                if (string.IsNullOrEmpty(m_connectionUri))
                    return m_uri;
                else
                    return m_connectionUri;
            }
            set 
            { 
                m_connectionUri = value; 
            }
        }

        public string SessionID { get { return m_sessionId; } }

        public string Token { get; private set; }

        /// <summary>
        /// Both a non-empty AppId and the server-advertised ChallengeResponseLogin feature are
        /// required.
        /// </summary>
        public bool CanPerformChallengeResponse { get { return !string.IsNullOrEmpty(AppId) && m_loginFeatures.HasFlag(ServerLoginFeatures.ChallengeResponseLogin); } }

        public bool DenyPasswordSave { get { return m_loginFeatures.HasFlag(ServerLoginFeatures.DenyPasswordSave); } }

        /// <summary>
        /// Returns null rather than throwing when a precondition fails or no stored key can answer
        /// the challenge, so the caller can try another login path. Once a response exists, it
        /// posts it and returns the wrapped result. Transport failures other than cancellation
        /// become DMSLoginException with ConnectFailed.
        /// </summary>
        private async Task<CallResult<LoginResult>?> PerformChallengeResponseLogin(CancellationToken cancellationToken, IProgressStatus progress, byte[] challenge, string secondFactor, params LoginParameter[] param)
        {
            // "(challenge == null || challenge.Length == 0)" means that we can only supporting replying to a given challenge, not initiation one.
            if (!m_loginFeatures.HasFlag(ServerLoginFeatures.ChallengeResponseLogin) || challenge == null || challenge.Length == 0 || string.IsNullOrEmpty(m_serverId) || string.IsNullOrEmpty(AppId))
                return null;

            // Flags are taken from param, and the language pair is copied from the current
            // settings, with either value null when no settings are set.
            var request = new LoginCRRequest()
            {
                MinServerAPI = MinServerAPI,
                MaxServerAPI = MaxServerAPI,
                ClientVersion = LibraryVersion,
                ClientServerUrl = this.Uri,
                KillOther = param.Any(p => p == LoginParameter.KillOtherSessions),
                Challange = challenge,
                APIIdent = APIIdent,
                TrustDevice = param.Any(p => p == LoginParameter.TrustDevice),
                LanguageSettings = new ServerV2.LanguageSettings()
                {
                    ApplicationLanguage = m_LanguageSettings?.ApplicationLanguage,
                    ClientLanguage = m_LanguageSettings?.ClientLanguage
                },
                DeviceId = ChallengeResponseCrypto.GenerateDeviceId(AppId)
            };

            try
            {
                // The key is addressed as AppId + "-" + m_serverId, the same composition
                // DropExistingKey uses, so both refer to the same stored key for one server.
                var response = ChallengeResponseCrypto.GenerateChallengeResponse(AppId + "-" + m_serverId, challenge);

                if (response == null)
                    return null;

                request.KeyId = response.KeyId;
                request.Response = response.Response;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Any failure except cancellation is treated as a missing key and ends in null;
                // cancellation propagates.
                Logging.WriteError("Unable to generate challenge response request: No matching key.");
                return null;
            }

            try
            {
                // Reports the server name and URI as the current progress text.
                progress.Status(-1, Name + " (" + Uri.ToString() + ")");

                Dictionary<string, string>? headers = null;
                // The second factor travels only as a "SecondFactor" HTTP header; without one, no
                // extra headers are sent.
                if (!string.IsNullOrEmpty(secondFactor))
                {
                    headers = new Dictionary<string, string>
                    {
                        { "SecondFactor", secondFactor }
                    };
                }

                // ContinueWith wraps the response in a nullable CallResult. Reading r.Result on a
                // faulted task rethrows its error wrapped in an AggregateException, which the
                // handler below receives.
                return await PerformRequestInt<LoginCRRequest, LoginResult>(HttpClient, HttpMethod.Post, "server/LoginChallengeResponse",
                    headers, request, cancellationToken).ContinueWith((r) => new CallResult<LoginResult>?(r.Result)).ConfigureAwait(false);
            }
            catch (Exception ex) when (!ex.Is<OperationCanceledException>())
            {
                throw new DMSLoginException(LoginResultType.ConnectFailed, ex);
            }
        }

        /// <summary>
        /// Returns the value from DropChallengeResponseKey for this server's key name. It returns
        /// null when AppId or serverId is empty, or when dropping throws.
        /// </summary>
        private string? DropExistingKey(string serverId)
        {
            if (string.IsNullOrEmpty(AppId) || string.IsNullOrEmpty(serverId))
                return null;

            try
            {
                return ChallengeResponseCrypto.DropChallengeResponseKey(AppId + "-" + serverId);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only DeviceId and Description are filled; KeyId and PublicKey stay null. The result is
        /// null when AppId or serverId is empty, or when generation throws, in which case the
        /// exception is logged.
        /// </summary>
        private ChallengeResponseData? GenerateDeviceIdData(string serverId)
        {
            if (string.IsNullOrEmpty(AppId) || string.IsNullOrEmpty(serverId))
                return null;

            try
            {
                return new ChallengeResponseData()
                {
                    KeyId = null,
                    DeviceId = ChallengeResponseCrypto.GenerateDeviceId(AppId),
                    Description = DeviceName,
                    PublicKey = null
                };
            }
            catch (Exception ex)
            {
                Logging.WriteError("Unable to generate device ID data.");
                Logging.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns true if the client was logged in by the connection logic as opposed by an explicit login call via an external API
        /// </summary>
        public bool LocalLogin
        {
            get
            {
                return m_localLogin;

            }
            set
            {
                m_localLogin = value;
            }
        }

        public bool ConnectionLogin
        {
            get
            {
                return m_connLogin;

            }
            set
            {
                m_connLogin = value;
            }
        }

        public NetworkCredential Credentials { get { return null; } }

        public string ServerVersion
        {
            get
            {
                return m_srvVersion;
            }
        }

        public void ResetConnection()
        {

        }

        /// <summary>
        /// Replaces the base URI as given, without the trailing-slash trim the constructor applies.
        /// ConnectionUri still prefers an explicit override.
        /// </summary>
        public void SetUri(string uri)
        {
            m_uri = uri;
        }

        public Types.LanguageSettings? LanguageSettings
        {
            get
            {
                return m_LanguageSettings;
            }
            // Stores a value only when it differs from the current one. Null to null is a no-op,
            // null versus non-null counts as a change, and two instances are compared field by
            // field. The change is pushed to the server only while Connected; otherwise it is just
            // kept for later requests.
            set
            {
                bool update = false;

                if (m_LanguageSettings == null && value == null)
                {
                    update = false;
                }
                else if (m_LanguageSettings == null && value != null)
                {
                    update = true;
                }
                else if (m_LanguageSettings != null && value == null)
                {
                    update = true;
                }
                else
                {
                    // Both values are non-null in this branch, so comparing the two language
                    // fields decides the update.
                    update = m_LanguageSettings.ApplicationLanguage != value!.ApplicationLanguage || m_LanguageSettings.ClientLanguage != value!.ClientLanguage;
                }

                if (update)
                {
                    m_LanguageSettings = value;
                    if (Connected)
                        UpdateLanguages(m_LanguageSettings);
                }
            }
        }

        public override string ServerUserId { get { return m_serverUserId; } }

        public string ClientName { get { return m_clientName; } set { m_clientName = value; } }

        public override string ConnectionId { get { return m_serverId; } }

        public override string Name { get { return m_name; } set { m_name = value; } }

        public override string Uri { get { return m_uri; } }

        /// <summary>
        /// Returns empty while disconnected. Otherwise it tries the login name, then the stored
        /// user name, then the operating-system account name.
        /// </summary>
        public override string UserName
        {
            get
            {
                if (!Connected)
                    return "";
                if (!string.IsNullOrEmpty(m_loginname))
                    return m_loginname;
                if (!string.IsNullOrEmpty(m_username))
                    return m_username;
                return Environment.UserName;
            }
        }

        /// <summary>
        /// Returns empty while disconnected, and falls back to UserName when no display name is
        /// known.
        /// </summary>
        public override string UserDisplayName
        {
            get
            {
                if (!Connected)
                    return "";

                if (!string.IsNullOrEmpty(m_userDisplayname))
                    return m_userDisplayname;

                return UserName;
            }
        }

        /// <summary>
        /// Grades the session by how long ago a text frame last arrived. For example, 12 s gives
        /// NoConnectionLevel1, 17 s gives NoConnectionLevel2 and 25 s gives NoConnection. Without a
        /// session the result is Disconnected. The pings sent by HandleMessages every idle 5 s keep
        /// this age low while the server answers.
        /// </summary>
        public override ConnectionStatus Status
        {
            get
            {
                if (HasSession)
                {
                    var dif = (DateTime.Now - m_lastNotificationFetch).TotalSeconds;

                    if (dif < 10)
                    {
                        // current connection
                        return ConnectionStatus.Connected;
                    }
                    else if (dif < 15)
                    {
                        return ConnectionStatus.NoConnectionLevel1;
                    }
                    else if (dif < 20)
                    {
                        return ConnectionStatus.NoConnectionLevel2;
                    }
                    else
                    {
                        return ConnectionStatus.NoConnection;
                    }
                }
                else
                {
                    return ConnectionStatus.Disconnected;
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread on the semaphore. When a login is needed and no reconnect is
        /// flagged, it queues one and sets the flag. With throwEx, it throws a session-lost
        /// exception if a login is needed or no session exists. Without throwEx, it returns
        /// !m_needsLogin even when HasSession is false.
        /// </summary>
        public bool IsAuthenticated(bool throwEx)
        {
            m_syncSemaphore.Wait();

            try
            {
                if (m_needsLogin)
                {
                    if (!m_performingSessionLost)
                    {
                        m_performingSessionLost = true;

                        // The reconnect runs on the thread pool; this call neither waits for it
                        // nor sees its outcome.
                        ThreadPool.QueueUserWorkItem((o) =>
                        {
                            DoPerformReconnect(this);
                        });
                    }
                }

                if (m_needsLogin && throwEx)
                    throw new DMSSessionLostException("Serverauthentifizierung fehlgeschlagen.");

                // We assume to have a session
                if (!HasSession && throwEx)
                    throw new DMSSessionLostException("Keine Verbindung zum Server.");

                return !m_needsLogin;
            }
            finally
            {
                // Released in finally, so a thrown session-lost exception does not leave the
                // semaphore held.
                m_syncSemaphore.Release();
            }
        }

        /// <summary>
        /// Starts the HandleMessages consumer, then keeps connecting the notification socket and
        /// reading frames until the token is cancelled. Each inner pass assembles one message and
        /// queues text messages for HandleMessages. A 401 during the handshake ends the session and
        /// the loop; other WebSocket errors retry after 5 s.
        /// </summary>
        private async Task ProcessNotifications(CancellationToken cancellationToken)
        {
            _ = Task.Run(async () => await HandleMessages(cancellationToken));

            var ub = new UriBuilder(new Uri(ConnectionUri).Append(new[] { "dms/Core/socket/" + WebUtility.UrlEncode(SessionID) + "/notifications" }));

            // An https base maps to wss, and any other scheme, including http, maps to ws.
            if (ub.Scheme == "https")
                ub.Scheme = "wss";
            else
                ub.Scheme = "ws";

            do
            {
                try
                {
                    // Each attempt uses a new socket. HandleMessages pings whichever instance this
                    // field holds at that moment.
                    m_webSocket = new ClientWebSocket();

                    await m_webSocket.ConnectAsync(ub.Uri, cancellationToken);



                    // An 8192-byte buffer is reused across frames; longer messages are joined
                    // across several ReceiveAsync calls in the MemoryStream.
                    var buffer = new ArraySegment<byte>(new byte[8192]);

                    while (m_webSocket.State == WebSocketState.Open)
                    {
                        using (var ms = new MemoryStream())
                        {
                            WebSocketReceiveResult result;
                            do
                            {
                                result = await m_webSocket.ReceiveAsync(buffer, cancellationToken);

                                // On a close frame, it waits 5 s and stops assembling. The socket
                                // is then no longer Open, so the reading loop ends and the outer
                                // loop reconnects. The delay takes no token, so cancellation can
                                // wait out these 5 s.
                                if (result.MessageType == WebSocketMessageType.Close)
                                {
                                    await Task.Delay(5000);
                                    break;
                                }

                                // Only the result.Count bytes actually received are copied from
                                // the buffer.
                                ms.Write(buffer.Array, buffer.Offset, result.Count);

                            } while (!result.EndOfMessage);

                            ms.Seek(0, SeekOrigin.Begin);

                            // Binary and close frames are dropped. Any text frame, including a
                            // Pong, counts as a sign of life for Status.
                            if (result.MessageType == WebSocketMessageType.Text)
                            {
                                m_lastNotificationFetch = DateTime.Now;

                                var message = await JsonSerializer.DeserializeAsync<WebSocketMessage>(ms, SerializerOptions);

                                m_messages.Enqueue(message!);
                                // Wakes HandleMessages to drain the queue.
                                m_messageEvent.Set();
                            }
                        }
                    }
                }
                catch (WebSocketException wex)
                {
                    // Only a handshake rejected with 401 is treated as a lost session.
                    if (wex.InnerException is WebException w && (w.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        PerformSessionLost(true, null);
                        break;
                    }
                    else
                        await Task.Delay(5000);
                }
                catch (TaskCanceledException)
                {

                }
                catch (OperationCanceledException)
                {

                }
                catch (InvalidOperationException)
                {

                }
                catch (Exception ex)
                {
                    // Other errors are logged, and the loop reconnects immediately without a
                    // delay.
                    Logging.WriteException(ex);
                }
            } while (!cancellationToken.IsCancellationRequested);

            try
            {
                // Uses CancellationToken.None because the loop's token is normally already
                // cancelled here. Close errors are ignored.
                if (m_webSocket?.State == WebSocketState.Open)
                {
                    await m_webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                }
            }
            catch { }

            // Signals once more so a waiting HandleMessages wakes and rechecks its token.
            m_messageEvent.Set();
            m_notificationTask = null;
            m_webSocket = null;
        }

        /// <summary>
        /// Waits up to 5 s for new messages. On a timeout it raises a status change if needed and
        /// pings the server. Each pass compares Status with the last seen value, then drains the
        /// queue: notifications are collected, job messages are timestamped into m_jobMessages,
        /// pongs are ignored and unknown types are logged. Collected notifications go out as one
        /// batch.
        /// </summary>
        private async Task HandleMessages(CancellationToken cancellationToken)
        {
            var notifications = new List<Notification>();
            var lastStatus = ConnectionStatus.Disconnected;

#pragma warning disable 8602, 8603, 8629, 8600

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // A false result means 5 s passed with no new messages, so this is the idle
                    // path.
                    if (!await m_messageEvent.WaitAsync(new TimeSpan(0, 0, 5), cancellationToken))
                    {
                        var status = Status;

                        if (status != lastStatus)
                            DoConnectionStatusChanged(this);

                        lastStatus = status;

                        if (m_webSocket?.State == WebSocketState.Open)
                        {
                            // The ping is a text frame. The Pong the server sends back arrives as
                            // text and refreshes m_lastNotificationFetch.
                            await m_webSocket?.SendAsync(new WebSocketMessage<object>()
                            {
                                Type = "Ping"
                            }.Serialize(), WebSocketMessageType.Text, true, cancellationToken);
                        }
                    }

                    {
                        // Rechecked after every wake. If silence had pushed Status to
                        // NoConnectionLevel1, a newly received frame brings it back to Connected,
                        // and the change event fires here.
                        var status = Status;

                        if (status != lastStatus)
                            DoConnectionStatusChanged(this);

                        lastStatus = status;
                    }


                    // Reset before draining, so a message enqueued during the drain sets the event
                    // again and the next wait returns at once.
                    m_messageEvent.Reset();

                    // Start of the 250 ms batching window.
                    var start = DateTime.Now;

                    while (m_messages.TryDequeue(out var message))
                    {
                        switch (message.Type)
                        {
                            case "Notification":
                                notifications.Add(message.GetData<Notification>());
                                break;
                            case "JobNotificationMessage":
                                lock (m_jobMessages)
                                {
                                    m_jobMessages.AddLast(new Tuple<JobNotificationMessage, DateTime>(message.GetData<JobNotificationMessage>()!, DateTime.Now));
                                }
                                break;
                            case "Pong":
                                break;
                            default:
                                Logging.WriteError("Ignoring invalid message '" + message.Type + "'.");
                                // Unknown types skip the batching wait below.
                                continue;
                        }

                        // avoid sending single notifications...
                        var wait = 250 - (int)(DateTime.Now - start).TotalMilliseconds;

                        if (notifications.Count > 0 && wait > 0)
                        {
                            await m_messageEvent.WaitAsync(TimeSpan.FromMilliseconds(wait), cancellationToken);
                        }
                    }

                    // All collected notifications are dispatched together as one array, and the
                    // list is reused for the next pass.
                    if (notifications.Count > 0)
                    {
                        DispatchNotifications(notifications.ToArray());
                        notifications.Clear();
                    }
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Errors other than cancellation are logged, and the loop keeps running.
                    Logging.WriteException(ex);
                }
            }

        }
        #endregion

        #region Dashboard

        public static int DataServiceMode { get; set; } = 0;

        private QueryableType GetMode()
        {
            return QueryableType.ODataV4Ex;
        }

        internal override MelnoTec.DMS.Connection.Types.QueryableResult<IDashboardEntry>? GetDashboardInternal()
        {
            if (GetMode() == QueryableType.ODataV3)
            {
                // Not supported for this server configuration...
                return null;
            }
            else
            {
                // A new context is created on each call. NoTracking keeps the entities it returns
                // out of its change tracking.
                var ds = new DataServiceContext(new Uri(ConnectionUri + "/dms/dashboard/odata/v4/"), Microsoft.OData.Client.ODataProtocolVersion.V4);
                ds.ResolveName = ResolveNameFromType;
                ds.ResolveType = ResolveTypeFromName;
                ds.MergeOption = Microsoft.OData.Client.MergeOption.NoTracking;

                // The model is built on first use and cached for later calls, with entity set
                // "Entries" keyed by "Id".
                if (m_dashboardV4Model == null)
                    m_dashboardV4Model = ODataModelBuilder.GetV4ODataModel(typeof(DashboardEntry), "Entries", new string[] { "Id" });

                ds.Format.UseJson(m_dashboardV4Model);

                // The query is deferred; no HTTP request is sent until it is enumerated, and only
                // then does the handler below run.
                var entries = ds.CreateQuery<ServerDashboardEntry>("Entries");

                // Runs for each request. It enables gzip and deflate decompression and reads Token
                // at send time, so a token replaced later is used by later requests.
                ds.SendingRequest2 += (o, a) =>
                {
#pragma warning disable CA1416, CS8600, CS8602 // Validate platform compatibility
                    ((HttpWebRequestMessage)a.RequestMessage).HttpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
#pragma warning restore CS8602 // Validate platform compatibility

                    a.RequestMessage.SetHeader("Authorization", "Bearer " + Token);
                };

                return new QueryableResult<IDashboardEntry>()
                {
                    DataService = ds,
                    Queryable = entries,
                    Type = QueryableType.ODataV4Ex
                };
            }
        }

        /// <summary>
        /// A reverse lookup over TypeMapping. Unmapped types give null, and Single throws if two
        /// keys map to the same type.
        /// </summary>
        protected string? ResolveNameFromType(Type clientType)
        {
            if (TypeMapping.ContainsValue(clientType))
                return TypeMapping.Single(kvp => kvp.Value == clientType).Key;
            else
                return null;
        }

        /// <summary>
        /// Names not in TypeMapping resolve to null.
        /// </summary>
        protected Type? ResolveTypeFromName(string typeName)
        {
            if (TypeMapping.ContainsKey(typeName))
                return TypeMapping[typeName];
            else
                return null;
        }

        internal async override Task<DateTime> GetDashboardLastChangedInternalAsync()
        {
            // Throws a session-lost exception before any request when a login is pending or no
            // session exists, and may queue a reconnect.
            IsAuthenticated(true);

            return (await PerformRequest<DataResult<DateTime>>(HttpMethod.Get, "dms/dashboard/lastchange").Throw()).Data;
        }

        internal override DateTime GetDashboardLastChangedInternal()
        {
            // Runs the async call on the thread pool and blocks on Result, so failures surface
            // wrapped in an AggregateException.
            return Task.Run(async () =>
            {
                return (await GetDashboardLastChangedInternalAsync());
            }).Result;
        }
        #endregion

        #region session

        /// <summary>
        /// returns the client configuration that needs to be applied by the CDMS
        /// </summary>
        public string ClientConfiguration { get; private set; }

        /// <summary>
        /// Starts from the caller's permissions (null gives none), adds the fixed capability names,
        /// then adds compatibility flags by API version. For example, apiVersion 42 adds
        /// NO_RECENT_EDIT_NOTIFY and NO_OAUTH_EMAIL, while 43 adds only NO_OAUTH_EMAIL. Any version
        /// below MaxServerAPI also adds NO_SMIME and NO_SCANREF_PASS. Duplicates are not removed.
        /// </summary>
        private IEnumerable<string> GetPermissionList(uint apiVersion, IEnumerable<string> permissions)
        {
            var permissionList = new List<string>();

            if (permissions != null)
                permissionList.AddRange(permissions);

            permissionList.Add(DMSConnection.TWO_FACTOR_AUTH);
            permissionList.Add(DMSConnection.SYNCED_PDF_PREVIEWS);
            permissionList.Add(DMSConnection.FILE_IMPORT_DATE);
            permissionList.Add(DMSConnection.INFIX_SEARCH);
            permissionList.Add(DMSConnection.MAIL_SERVER_CONFIG);
            permissionList.Add(DMSConnection.DEVICE_MANAGEMENT);
            permissionList.Add(DMSConnection.EXTENDED_FOLDER_CONFIG);
            permissionList.Add(DMSConnection.RECENT_EDITS);
            permissionList.Add(DMSConnection.FAVORITE_CHANGE_NOTIFICATIONS);
            permissionList.Add(DMSConnection.DMS_PARAMETERS);
            permissionList.Add(DMSConnection.CURRENT_LANGUAGE_UPDATE);
            permissionList.Add(DMSConnection.DESTROY_ACTION);
            permissionList.Add(DMSConnection.NEW_LINK_STYLE);
            permissionList.Add(DMSConnection.SUPPORTS_LINKS);

            if (apiVersion < 43)
            {
                permissionList.Add(DMSConnection.NO_RECENT_EDIT_NOTIFY);
            }

            if (apiVersion < 44)
            {
                permissionList.Add(DMSConnection.NO_OAUTH_EMAIL);
            }

            if (apiVersion < MaxServerAPI)
            {
                permissionList.Add(DMSConnection.NO_SMIME);
                permissionList.Add(DMSConnection.NO_SCANREF_PASS);
            }

            return permissionList;
        }


        /// <summary>
        /// Runs LoginAsync on the thread pool and polls it every 100 ms. When progress.Cancel
        /// becomes true, it cancels the token and throws OperationCanceledException at once,
        /// without waiting for the task to stop.
        /// </summary>
        internal override void LoginInternal(IProgressStatus progress, string username, string password, string? secondFactor, params LoginParameter[] param)
        {
            var cts = new CancellationTokenSource();
            var task = Task.Run(async () => await LoginAsync(progress, username, password, secondFactor, param, null, cts.Token));

            try
            {
                while (!task.IsCompleted)
                    if (!task.Wait(100) && progress.Cancel)
                    {
                        cts.Cancel();
                        throw new OperationCanceledException();
                    }

                // Rethrows a fault that finished between the last poll and this call.
                task.Wait();
            }
            catch (AggregateException ex)
            {
                // Unwraps the AggregateException and rethrows the inner exception with its
                // original stack trace. The following throw only satisfies the compiler.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        public override bool NoSessionOwner { get { return m_noSessionOwner; } }

        /// <summary>
        /// Open connection regardless of username/password, this is used for web based access.
        /// </summary>
        public async Task SetSession(string sessionId, string authKey, bool withNotifications = false)
        {
            // Does nothing when already connected.
            if (Connected)
                return;

            try
            {
                await SetSessionInternal(sessionId, authKey, withNotifications);
            }
            catch (Exception eOriginal) when (ExceptionHandling.NeedsExceptionTransform(eOriginal))
            {
                throw ExceptionHandling.TransformException(eOriginal);
            }
        }

        /// <summary>
        /// Marks the session active without a login, so IsAuthenticated passes. m_noSessionOwner is
        /// set and old lock entries are cleared. The two server-information calls run in order
        /// after the token is stored. When notifications are wanted, the timestamp is reset so
        /// Status starts at Connected instead of an old age, and the previous loops are cancelled
        /// before new ones start.
        /// </summary>
        internal async Task SetSessionInternal(string sessionId, string authKey, bool withNotifications)
        {
            m_sessionId = sessionId;
            m_needsLogin = false;
            HasSession = true;
            m_noSessionOwner = true;

            m_activeLocks.Clear();

            Token = authKey;

            await UpdateServerInformation(CancellationToken.None);
            await GetServerInformationInternalAsync();

            if (withNotifications)
            {
                m_lastNotificationFetch = DateTime.Now;
                m_cancellationToken.Cancel();

                // The task captures this local source, so it keeps its own token even if the field
                // is replaced later.
                var cts = m_cancellationToken = new CancellationTokenSource();

                m_notificationTask = Task.Run(async () => await ProcessNotifications(cts.Token));
            }
        }

        /// <summary>
        /// Token login passes null user name, password and second factor, together with the
        /// caller's HttpClient, to LoginAsync.
        /// </summary>
        Task IServerConnection.TokenLoginAsync(IProgressStatus progress, LoginParameter[] param, HttpClient httpClient, CancellationToken cancellationToken)
        {
            return LoginAsync(progress, null, null, null, param, httpClient, cancellationToken);
        }
        #endregion
    }
}
