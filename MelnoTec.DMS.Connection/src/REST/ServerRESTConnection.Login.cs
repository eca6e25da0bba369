/*
 * Handles login, password change, disconnect and impersonation tokens for the REST connection, all
 * of which update one shared set of session fields. LoginAsync first calls InternalPreConnect,
 * which reads the server's id, version, login features and a challenge. It then chooses between
 * challenge-response login and user/password login, copies the server's LoginResult into session
 * state, starts the notification loop if none is running, and raises DoNewSession on a pool
 * thread. ChangePasswordInternal copies its result in the same way but runs synchronously.
 * DisconnectInternal stops notifications, can drop saved credentials, and clears the session.
 * m_syncSemaphore serializes login, password change and the session-owning disconnect path.
 */
using MelveVo;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.ServerV2;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LoginResultType = MelnoTec.DMS.Connection.Types.LoginResultType;
using RequestResultType = MelnoTec.DMS.Connection.ServerV2.RequestResultType;
using SavedLoginState = MelnoTec.DMS.Connection.ServerV2.SavedLoginState;

namespace MelnoTec.DMS.Connection.REST
{
    public partial class ServerRESTConnection : DMSConnection, IServerConnection
    {
        /// <summary>
        /// Logs in asynchronously and fills the session fields, or throws DMSLoginException. The
        /// token client, the username and ConnectionLogin together choose the login route. Every
        /// exit passes through the outer finally, which releases the semaphore and resets the
        /// in-progress markers.
        /// </summary>
        private async Task LoginAsync(IProgressStatus progress, string username, string password,
            string secondFactor, LoginParameter[] param, HttpClient tokenLoginCLient,
            CancellationToken cancellationToken = default(CancellationToken))
        {

            // A second call made while m_inDoLogin is set fails at once with PerformingLogin. It
            // does not queue behind the semaphore.
            if (m_inDoLogin)
            {
                throw new DMSLoginException(LoginResultType.PerformingLogin);
            }
            m_inDoLogin = true;

            // The counter is raised before waiting on the semaphore and lowered in the outer
            // finally, so a caller that is still waiting is counted too.
            Interlocked.Increment(ref m_numConnecting);

            // The same semaphore guards ChangePasswordInternal and DisconnectInternal, so none of
            // them can interleave with this login's state updates.
            await m_syncSemaphore.WaitAsync();
            try
            {
                // A caller that waited while another login succeeded returns here without sending
                // a second request. The outer finally still releases the semaphore and decrements
                // the counter.
                if (Connected) return; // Second login attempt from another thread? 

                Logging.WriteDebug("Connection attempt: " + Uri);

                CallResult<LoginResult> res;

                try
                {
                    // Besides returning the server's challenge bytes, this sets m_serverId,
                    // m_loginFeatures and ConnectionLogin, and the branch conditions below read
                    // those values.
                    byte[] challenge = await InternalPreConnect(cancellationToken, progress, username, password);

                    // Stored challenge-response credentials are tried only when there is no
                    // external authentication, no token client and no username.
                    if (!ConnectionLogin && tokenLoginCLient == null && string.IsNullOrEmpty(username))
                    {
                        if (param.Any(p => p == LoginParameter.PerformChallengeResponseLogin))
                        {
                            // A missing value is handled below as "no stored challenge-response
                            // login was usable" and leads to a user/password fallback.
                            CallResult<LoginResult>? loginRes =
                                await PerformChallengeResponseLogin(cancellationToken, progress, challenge, secondFactor, param);
                            // Second attempt if we get 'InvalidChallenge'
                            if (loginRes.HasValue && loginRes.Value.Type == RequestResultType.LoginError &&
                                loginRes.Value.Response.Result == ServerV2.LoginResultType.InvalidChallenge)
                            {
                                // An InvalidChallenge reply carries a new challenge in
                                // loginRes.Value.Challenge, and that challenge is used for exactly
                                // one retry.
                                loginRes = await PerformChallengeResponseLogin(cancellationToken, progress, loginRes.Value.Challenge,
                                    secondFactor, param);
                            }
                            // Second attempt
                            if (!loginRes.HasValue)
                            {
                                // The stored key for this server is discarded before the fallback.
                                // SaveChallengeResponseLogin is removed so that the fallback does
                                // not try to store new challenge-response data.
                                DropExistingKey(m_serverId);
                                res = await PerformUserPasswordLogin(tokenLoginCLient, cancellationToken, progress, username, password, secondFactor,
                                    param.Where(p => p != LoginParameter.SaveChallengeResponseLogin).ToArray());
                            }
                            else
                            {
                                res = loginRes.Value;
                            }
                            // This applies both to the retried challenge-response result and to
                            // the fallback result. If either still reports InvalidChallenge or
                            // InvalidCredentials, the stored key is dropped and the caller gets
                            // AuthentificationRequired.
                            if (res.Type == RequestResultType.LoginError && (res.Response.Result == ServerV2.LoginResultType.InvalidChallenge ||
                                res.Response.Result == ServerV2.LoginResultType.InvalidCredentials))
                            {
                                DropExistingKey(m_serverId);
                                throw new DMSLoginException(LoginResultType.AuthentificationRequired); // Second login restart, has to be done by user
                            }
                        }
                        else
                        {
                            // Without PerformChallengeResponseLogin, an anonymous login still
                            // strips the save flag, so no challenge-response data is requested.
                            res = await PerformUserPasswordLogin(tokenLoginCLient, cancellationToken, progress, username, password, secondFactor,
                                param.Where(p => p != LoginParameter.SaveChallengeResponseLogin).ToArray());
                        }
                    }
                    else
                    {
                        // With a username, a token client or external auth, the parameters are
                        // passed unchanged, so SaveChallengeResponseLogin may ask the server to
                        // store credentials.
                        res = await PerformUserPasswordLogin(tokenLoginCLient, cancellationToken, progress, username, password, secondFactor, param);
                        // On this path InvalidChallenge means the server could not store the
                        // credentials. The login is repeated once without the save flag, so the
                        // user can still get in.
                        if (res.Type == RequestResultType.LoginError &&
                            res.Response.Result == ServerV2.LoginResultType.InvalidChallenge)
                        {
                            // Unable to save credentials, repeat without challenge response data
                            Logging.WriteError("Unable to store chredentials for challenge response login.");
                            res = await PerformUserPasswordLogin(tokenLoginCLient, cancellationToken, progress, username, password, secondFactor,
                                param.Where(p => p != LoginParameter.SaveChallengeResponseLogin).ToArray());
                        }
                    }

                    // NotAuthenticated is not expected as a reply to a login request, so it is
                    // reported as InternalError.
                    if (res.Type == RequestResultType.NotAuthenticated)
                    {
                        throw new DMSLoginException(LoginResultType.InternalError);
                    }

                    if (res.Type == RequestResultType.LoginError)
                    {
                        // The server's result code becomes the DMS login result. Any second-factor
                        // info is attached so the caller can prompt for the factor and call again.
                        throw new DMSLoginException(res.Response.Result.ToDMSType())
                        {
                            SecondFactorInfo = res.Response.SecondFactorInfo?.ToDMSType(this),
                        };
                    }

                    // throw if we have an internal error
                    // other parameters have been handled in
                    // AwaitOperationResult...
                    res.Throw();

                }
                finally
                {
                    // Listeners hear about the status change both after a successful login and
                    // after one that throws.
                    DoConnectionStatusChanged(this);
                }

                // These assignments run only when none of the checks above threw, so a failed
                // login leaves the previous session fields unchanged.
                m_sessionId = res.Response.SessionID;
                Token = res.Response.Token;
                m_serverUserId = res.Response.ServerUserID;
                m_loginname = res.Response.SessionUserName;
                m_userDisplayname = res.Response.SessionUserDisplayName;
                m_srvAPI = res.Response.ServerAPIVersion;

                PluginConfig = res.Response.PluginConfig.ToDMSArray();
                // we override default connection clientName if server response is valid
                if (!string.IsNullOrEmpty(res.Response.ServerClientName))
                {
                    m_clientName = res.Response.ServerClientName;
                }

                MailConfiguration = res.Response.MailConfiguration.ToDMSType();

                ClientConfiguration = res.Response.ClientConfiguration;

                // The raw permissions are adjusted for the negotiated API version and written back
                // into the response before ToDMSType, so Configuration holds the adjusted list.
                IEnumerable<string> permList = GetPermissionList(m_srvAPI, res.Response.Configuration.Permissions);
                res.Response.Configuration.Permissions = permList.ToArray();

                Configuration = res.Response.Configuration.ToDMSType();

                // The username is stored exactly as passed. After a challenge-response or token
                // login it may therefore be null or empty.
                m_username = username;

                // Resetting this timestamp makes notification fetching start from the moment of
                // login.
                m_lastNotificationFetch = DateTime.Now;

                // Together these flags mark a live session and allow later session-lost handling.
                // DisconnectInternal sets them the other way.
                m_hasSession = true;
                m_needsLogin = false;
                m_performingSessionLost = false;

                // Locks recorded for an earlier session do not belong to this one, so the list is
                // emptied.
                m_activeLocks.Clear();

                Logging.WriteInfo("Connected to: " + Uri);
                Logging.WriteInfo("Server version: " + m_srvVersion);

                // The loop is restarted only if none is running. The old token source is cancelled
                // first, and the lambda captures the local cts, so the loop keeps its own token
                // even if the field is replaced later.
                if (m_notificationTask == null || m_notificationTask.IsCompleted)
                {
                    m_cancellationToken.Cancel();
                    var cts = m_cancellationToken = new CancellationTokenSource();

                    m_notificationTask = Task.Run(async () => await ProcessNotifications(cts.Token));
                }

                // Handlers of DoNewSession run on a pool thread rather than this call's thread.
                // They may start before or after the semaphore is released.
                System.Threading.ThreadPool.QueueUserWorkItem(x =>
                {
                    DoNewSession(this);
                });
            }
            finally
            {
                // The semaphore is released before m_inDoLogin is cleared. Until both steps are
                // done, a new LoginAsync call is still refused with PerformingLogin.
                m_syncSemaphore.Release();

                m_inDoLogin = false;

                Interlocked.Decrement(ref m_numConnecting);
            }
        }

        /// <summary>
        /// Reads the server descriptor from the "server" endpoint and caches its version, id and
        /// login features. It returns the challenge that came with that reply.
        /// </summary>
        private async Task<byte[]> UpdateServerInformation(CancellationToken cancellationToken)
        {
            CallResult<GetServerResult> serverRes = await PerformRequest<GetServerResult>(HttpMethod.Get,
                    "server", cancellationToken)
                    .ConfigureAwait(false);

            m_srvVersion = serverRes.Response.Version;
            m_serverId = serverRes.Response.Id;
            m_loginFeatures = serverRes.Response.LoginFeatures;
            // ConnectionLogin is true when the server offers ExternAuth. PerformUserPasswordLogin
            // then leaves out the user and password and may use an authenticating message handler.
            ConnectionLogin = serverRes.Response.LoginFeatures.HasFlag(ServerLoginFeatures.ExternAuth);

            return serverRes.Challenge;
        }

        /// <summary>
        /// Wraps UpdateServerInformation so that connection failures surface as DMSLoginException.
        /// It also detects servers that lack the "server" endpoint.
        /// </summary>
        private async Task<byte[]> InternalPreConnect(CancellationToken cancellationToken, IProgressStatus progress, string username, string password)
        {
            try
            {
                progress.Status(-1, tr._("{0} ({1})", Name, Uri.ToString()));

                return await UpdateServerInformation(cancellationToken);
            }
            catch (HttpStatusException se) when (se.StatusCode == HttpStatusCode.NotFound ||
                                              se.StatusCode == HttpStatusCode.Forbidden ||
                                              se.StatusCode == HttpStatusCode.MethodNotAllowed)
            {
                // A 404, 403 or 405 on the server endpoint leads to a legacy probe using the given
                // credentials. If the probe matches, the result is UnsupportedServerVersion;
                // otherwise the original HTTP error is rethrown.
                if (await IsLegacyDMSServer(username, password))
                {
                    throw new DMSLoginException(LoginResultType.UnsupportedServerVersion, null);
                }

                throw;
            }
            catch (Exception ex) when (!ex.Is<DMSException>() && !ex.Is<OperationCanceledException>())
            {
                // Exceptions that are already DMS exceptions, and cancellations, pass through
                // unchanged. Any other failure, such as a DNS or socket error, becomes
                // ConnectFailed with the unwrapped inner exception.
                throw new DMSLoginException(LoginResultType.ConnectFailed, ex.Unwrap());
            }
        }


        /// <summary>
        /// Builds a LoginRequest and posts it to server/Login, or to server/TokenLogin when a
        /// client is supplied. A 401 and other transport failures are turned into
        /// DMSLoginException.
        /// </summary>
        private async Task<CallResult<LoginResult>> PerformUserPasswordLogin(HttpClient client, CancellationToken cancellationToken, IProgressStatus progress, string username, string password,
            string secondFactor, params LoginParameter[] param)
        {
            try
            {
                progress.Status(-1, tr._("{0} ({1})", Name, Uri.ToString()));

                LoginRequest req = new LoginRequest
                {
                    MinServerAPI = MinServerAPI,
                    MaxServerAPI = MaxServerAPI
                };

                // With external authentication the identity comes from the HTTP handler and not
                // from the request body, so user and password are left unset.
                if (!ConnectionLogin)
                {
                    req.User = username;
                    req.Password = password;
                }


                req.ClientVersion = LibraryVersion;
                req.ClientServerUrl = Uri;

                req.CreateUser = param.Any(p => p == LoginParameter.CreateUser);

                req.KillOther = param.Any(p => p == LoginParameter.KillOtherSessions);

                req.APIIdent = APIIdent;

                req.TrustDevice = param.Any(p => p == LoginParameter.TrustDevice);

                req.LanguageSettings = new ServerV2.LanguageSettings { ApplicationLanguage = m_LanguageSettings?.ApplicationLanguage, ClientLanguage = m_LanguageSettings?.ClientLanguage };

                // Challenge-response data is generated only when it was requested and the server
                // advertises ChallengeResponseLogin. Otherwise only device-id data is sent.
                if (param.Any(p => p == LoginParameter.SaveChallengeResponseLogin) &&
                    m_loginFeatures.HasFlag(ServerLoginFeatures.ChallengeResponseLogin))
                {
                    req.SaveCR = GenerateChallengeResponseData(m_serverId);
                }
                else
                {
                    req.SaveCR = GenerateDeviceIdData(m_serverId);
                }

                Dictionary<string, string> headers = null;
                // The second factor goes in a request header, not in the body. When it is empty,
                // headers stays null.
                if (!string.IsNullOrEmpty(secondFactor))
                {
                    headers = new Dictionary<string, string>();
                    headers["SecondFactor"] = secondFactor;
                }

                // External authentication without a token client uses a short-lived HttpClient
                // built around the auth handler. A NetworkCredential is passed only when a
                // username is given. The client is disposed after the single request.
                if (ConnectionLogin && client == null)
                {
                    var hnd = ServerConnection.GetAuthHttpMessageHandler(
                        string.IsNullOrEmpty(username) ? null :
                        new NetworkCredential(username, password));

                    using (var credClient = new HttpClient(new TimeoutHandler() { InnerHandler = hnd }))
                    {
                        return await PerformRequestInt<LoginRequest, LoginResult>(credClient, HttpMethod.Post, "server/Login", headers, req, cancellationToken);
                    }
                }
                else
                {
                    // A supplied client means token login and selects the TokenLogin endpoint.
                    // Otherwise the connection's shared HttpClient posts to Login.
                    return await PerformRequestInt<LoginRequest, LoginResult>(client ?? HttpClient, HttpMethod.Post, (client != null) ? "server/TokenLogin" : "server/Login", headers, req, cancellationToken);
                }
            }
            catch (HttpStatusException hse) when (hse.StatusCode == HttpStatusCode.Unauthorized)
            {
                // With external auth and an explicit username, a 401 means the supplied
                // credentials were rejected. In every other case the user is told that
                // authentication is required.
                if (ConnectionLogin && !string.IsNullOrEmpty(username))
                {
                    throw new DMSLoginException(LoginResultType.WrongUsernameOrPassword, hse);
                }
                else
                {
                    throw new DMSLoginException(LoginResultType.AuthentificationRequired, hse);
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Every other failure except cancellation, including server errors raised by
                // PerformRequestInt, is reported as ConnectFailed.
                throw new DMSLoginException(LoginResultType.ConnectFailed, ex);
            }
        }
        /// <summary>
        /// Changes the password synchronously and takes over the returned session. It then raises
        /// either DoNewSession or DoServerConfigurationChanged.
        /// </summary>
        internal override void ChangePasswordInternal(string username, string oldPassword, string newPassword, string secondFactor, params LoginParameter[] param)
        {
            bool newSession = false;

            m_syncSemaphore.Wait();
            try
            {
                CallResult<ChangePasswordResult> res;
                IEnumerable<string> permList;
                try
                {
                    try
                    {
                        ChangePasswordRequest req = new ChangePasswordRequest
                        {
                            MinServerAPI = MinServerAPI,
                            MaxServerAPI = MaxServerAPI,
                            User = username,
                            OldPassword = oldPassword,
                            NewPassword = newPassword,
                            ClientVersion = LibraryVersion,
                            ClientServerUrl = Uri
                        };


                        req.APIIdent = APIIdent;

                        req.TrustDevice = param.Any(p => p == LoginParameter.TrustDevice);

                        req.LanguageSettings = new ServerV2.LanguageSettings { ApplicationLanguage = m_LanguageSettings?.ApplicationLanguage, ClientLanguage = m_LanguageSettings?.ClientLanguage };

                        req.SaveCR = GenerateDeviceIdData(m_serverId);

                        Dictionary<string, string> headers = new Dictionary<string, string>();
                        // An existing token is sent as a bearer token, so the change can apply to
                        // the current session. The second factor is added the same way as for
                        // login.
                        if (Token != null)
                        {
                            headers["Authorization"] = "Bearer " + Token;
                        }
                        if (!string.IsNullOrEmpty(secondFactor))
                        {
                            headers["SecondFactor"] = secondFactor;
                        }

                        // The async request is run on the thread pool and blocked on with .Result.
                        // Any fault therefore arrives as an AggregateException, which the catch
                        // below wraps into ConnectFailed.
                        res = Task.Run(async () => await PerformRequestInt<ChangePasswordRequest, ChangePasswordResult>(HttpClient, HttpMethod.Post, "server/ChangePassword", headers, req, CancellationToken.None)).Result;
                    }
                    catch (Exception ex)
                    {
                        // This catch covers building and sending the request only. The result
                        // checks below sit outside it, so their DMSLoginException is not
                        // rewrapped.
                        throw new DMSLoginException(LoginResultType.ConnectFailed, ex);
                    }

                    if (res.Type == RequestResultType.NotAuthenticated)
                    {
                        throw new DMSLoginException(LoginResultType.InternalError);
                    }

                    if (res.Type == RequestResultType.LoginError)
                    {
                        throw new DMSLoginException(res.Response.Result.ToDMSType())
                        {
                            PasswordPolicy = res.Response.PasswordPolicy?.ToDMSType(),
                            SecondFactorInfo = res.Response.SecondFactorInfo?.ToDMSType(this),
                        };
                    }

                    // throw if we have an internal error
                    // other parameters have been handled in
                    // AwaitOperationResult...
                    res.Throw();
                }
                finally
                {
                    DoConnectionStatusChanged(this);
                }

                // The session counts as new when none existed or the server returned a different
                // session id. For example, an existing session "A" followed by a reply with "A" is
                // not new.
                newSession = !m_hasSession || m_sessionId != res.Response.SessionID;

                m_sessionId = res.Response.SessionID;
                // When the reply carries no token, the current one is kept, so an in-place
                // password change does not log the client out.
                Token = res.Response.Token ?? Token;
                m_serverUserId = res.Response.ServerUserID;
                m_srvAPI = res.Response.ServerAPIVersion;
                m_loginname = res.Response.SessionUserName;
                m_userDisplayname = res.Response.SessionUserDisplayName;

                PluginConfig = res.Response.PluginConfig.ToDMSArray();

                // we override default connection clientName if server response is valid
                if (!string.IsNullOrEmpty(res.Response.ServerClientName))
                {
                    m_clientName = res.Response.ServerClientName;
                }

                MailConfiguration = res.Response.MailConfiguration.ToDMSType();

                ClientConfiguration = res.Response.ClientConfiguration;

                permList = GetPermissionList(m_srvAPI, res.Response.Configuration.Permissions);
                res.Response.Configuration.Permissions = permList.ToArray();

                Configuration = res.Response.Configuration.ToDMSType();
                // The flags and the notification timestamp are reset only for a new session. A
                // changed password within the same session keeps them.
                if (newSession)
                {
                    m_lastNotificationFetch = DateTime.Now;

                    m_hasSession = true;
                    m_needsLogin = false;
                    m_performingSessionLost = false;
                }

                Logging.WriteInfo("Connected to: " + Uri);

                // This uses the same restart rule as LoginAsync: a running notification loop is
                // left alone.
                if (m_notificationTask == null || m_notificationTask.IsCompleted)
                {
                    m_cancellationToken.Cancel();
                    var cts = m_cancellationToken = new CancellationTokenSource();

                    m_notificationTask = Task.Run(async () => await ProcessNotifications(cts.Token));
                }
            }
            finally
            {
                m_syncSemaphore.Release();
            }

            // The event is queued after the semaphore has been released. A new session raises
            // DoNewSession; otherwise only the configuration is reported as changed.
            System.Threading.ThreadPool.QueueUserWorkItem(x =>
            {
                if (newSession)
                {
                    DoNewSession(this);
                }
                else
                {
                    DoServerConfigurationChanged(this);
                }
            });
        }

        /// <summary>
        /// Ends the session. When dropSavedCredentials is set, it also removes stored credentials
        /// locally and on the server.
        /// </summary>
        internal override void DisconnectInternal(bool dropSavedCredentials)
        {
            // A connection without a session owner only stops its notification loop and clears
            // HasSession. It sends no server request and raises no event.
            if (NoSessionOwner)
            {
                if (m_notificationTask != null)
                {
                    m_cancellationToken.Cancel();
                    m_notificationTask = null;
                }

                HasSession = false;
                return;
            }

            m_syncSemaphore.Wait();
            try
            {
                // Without a session or a session id there is nothing to end, and the finally below
                // still releases the semaphore.
                if (!HasSession || string.IsNullOrEmpty(m_sessionId)) return;

                if (m_notificationTask != null)
                {
                    m_cancellationToken.Cancel();
                    m_notificationTask = null;
                }

                // Failures while dropping credentials are logged and never stop the disconnect
                // itself.
                if (dropSavedCredentials)
                {
                    try
                    {
                        string id = string.Empty;
                        if (!string.IsNullOrEmpty(m_serverId))
                        {
                            // DropExistingKey returns an id for the dropped key. When that id is
                            // empty, no server request is made.
                            id = DropExistingKey(m_serverId);
                        }

                        if (!string.IsNullOrEmpty(id))
                        {
                            // Users with DEVICE_MANAGEMENT remove the trusted-device entry through
                            // DropSavedLogins. Everyone else asks the server to drop the
                            // challenge-response key with that id.
                            if (Configuration.HasPermission(DMSConnection.DEVICE_MANAGEMENT))
                            {
                                DropSavedLoginsRequest req = new DropSavedLoginsRequest();

                                try
                                {
                                    req.Logins = new[]
                                    {
                                    new SavedLoginInfo
                                    {
                                        Id = id,
                                        State = SavedLoginState.TrustDevice,
                                    },
                                };

                                    // The request is blocked on synchronously. Throw turns a
                                    // failed result into an exception, which the catch just below
                                    // logs.
                                    Task.Run(async () => await PerformRequest<DropSavedLoginsRequest>(HttpMethod.Post,
                                        "dms/Core/DropSavedLogins", req, CancellationToken.None)).Result.Throw();
                                }
                                catch (Exception dropEx)
                                {
                                    Logging.WriteException(dropEx);
                                }
                            }
                            else
                            {
                                try
                                {
                                    var req = new DropChallengeResponseRequest
                                    {
                                        KeyId = id,
                                    };

                                    Task.Run(async () => await PerformRequest<DropChallengeResponseRequest>(HttpMethod.Post,
                                        "dms/Core/DropChallengeResponse", req, CancellationToken.None)).Result.Throw();
                                }
                                catch (Exception dropEx)
                                {
                                    Logging.WriteException(dropEx);
                                }
                            }
                        }
                    }
                    catch (Exception mainEx)
                    {
                        Logging.WriteException(mainEx);
                    }
                }
                try
                {
                    // The disconnect request runs in the background. Any exception thrown while
                    // starting it is ignored, so local cleanup always continues.
                    ServerDissconectInternal();
                }
                catch { }

                // The username is cleared even when the session-lost block below is skipped.
                m_username = null;

                // Inform Client that connection is lost
                if (!m_performingSessionLost)
                {
                    // Session state is cleared here while the semaphore is held. DoSessionLost
                    // is raised on a pool thread, and only if a session was still marked present.
                    bool hasSession = HasSession;
                    HasSession = false;
                    m_needsLogin = true;
                    m_sessionId = "";
                    Token = null;

                    // This flag stops a second disconnect from clearing state and raising
                    // DoSessionLost again. Only a later successful login or a new session from a
                    // password change resets it.
                    m_performingSessionLost = true;

                    if (hasSession)
                    {
                        ThreadPool.QueueUserWorkItem(x =>
                        {
                            Logging.WriteInfo("Disconnected from: " + Uri);

                            DoSessionLost(this, new SessionLostEventArgs(true));
                        });
                    }
                }
            }
            finally
            {
                m_syncSemaphore.Release();
            }
        }

        /// <summary>
        /// Sends server/Disconnect in the background using a new HttpClient rather than the shared
        /// one. Failures are only logged.
        /// </summary>
        private void ServerDissconectInternal()
        {
            Logging.WriteInfo("Disconnect from: " + Uri);

            // The header is built before the task starts, so it holds the current token even after
            // the disconnect clears Token.
            Dictionary<string, string> headers = new Dictionary<string, string>();
            if (Token != null)
            {
                headers["Authorization"] = "Bearer " + Token;
            }

            // The task is not awaited, so DisconnectInternal returns without waiting for the
            // server to confirm.
            Task.Run(async () =>
            {

                try
                {
                    var hnd = ServerConnection.GetHttpMessageHandler();
                    using (var client = new HttpClient(new TimeoutHandler() { InnerHandler = hnd }))
                    {
                        await PerformRequestInt<object, object>(client, HttpMethod.Get, "server/Disconnect", headers, null, CancellationToken.None);
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            });
        }

        /// <summary>
        /// Requests an impersonalisation token through the caller's HttpClient with no extra
        /// headers. Throw raises on a failed result before Token is read.
        /// </summary>
        async Task<string> IServerConnection.TokenCreateImpersonalisationTokenAsync(HttpClient httpClient, CancellationToken cancellationToken)
        {
            return (await PerformRequestInt<object, CreateImpersonalisationTokenResult>(httpClient, HttpMethod.Get, "dms/Core/CreateImpersonalisationToken", new Dictionary<string, string>(), null, cancellationToken).Throw()).Token;
        }
        /// <summary>
        /// Posts the requester details and lifetime and blocks on the reply. Throw turns a failed
        /// call into an exception, so only a successful call returns a token.
        /// </summary>
        internal override string CreateImpersonalisationTokenInternal(string requesterSessionId, string applicationName, string requester, string requesterDisplayName, TimeSpan lifeTime)
        {
            IsAuthenticated(true);

            var req = new CreateImpersonalisationTokenRequest();
            req.RequesterSessionId = requesterSessionId;
            req.ApplicationName = applicationName;
            req.Requester = requester;
            req.RequesterDisplayName = requesterDisplayName;
            req.LifeTime = lifeTime;

            return Task.Run(async () => await PerformRequest<CreateImpersonalisationTokenRequest, CreateImpersonalisationTokenResult>(HttpMethod.Post, "dms/Core/CreateImpersonalisationToken", req, default(CancellationToken))).Result.Throw().Token;
        }
    }
}
