using IdentityModel;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;
using MelnoTec.Common;
using MelnoTec.DATEVconnect.DatevDataTypes;
using MelnoTec.DATEVconnect.DatevTypes;
using MelnoTec.DATEVconnect.TypeWrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Type = MelnoTec.DATEVconnect.TypeWrapper.Type;

namespace MelnoTec.DATEVconnect
{
    /// <summary>
    /// HTTP and OpenID Connect client of the DATEV services: signs in through the browser handed
    /// in, keeps the tokens in the token safe, refreshes them when they run out and sends the jobs
    /// API requests of an upload.
    /// </summary>
    public class RequestHandler
    {
        private const string Scopes = "openid profile accounting:clients:read accounting:dxso-jobs";
        private const string OfflineAccessScope = "offline_access";
        private const string ClientIdHeader = "X-DATEV-Client-Id";

        private readonly bool m_useSandbox;
        private readonly IMessageHandler m_messageHandler;
        private readonly IBrowser m_browser;
        private readonly ITokenSafe m_tokenSafe;
        private readonly bool m_useOfflineAccess;
        private readonly StatusMessageConstants m_statusMessages;
        private OidcClient m_oidcClient;
        private HttpClient m_apiClient;
        private string m_accessToken;
        private string m_refreshToken;

        public RequestHandler(bool useSandbox, IMessageHandler messageHandler, IBrowser browser, ITokenSafe tokenSafe, bool useOfflineAccess, ITranslationHelper tr)
        {
            m_useSandbox = useSandbox;
            m_messageHandler = messageHandler;
            m_browser = browser;
            m_tokenSafe = tokenSafe;
            m_useOfflineAccess = useOfflineAccess;
            m_statusMessages = new StatusMessageConstants(tr);
        }

        private static string ClientId(bool useSandbox) => useSandbox ? DatevConstants.AppClientIdSandbox : DatevConstants.AppClientIdProductive;

        private static string ClientSecret(bool useSandbox) => useSandbox ? DatevConstants.SecretSandbox : DatevConstants.SecretProductive;

        private OidcClient Oidc
        {
            get
            {
                if (m_oidcClient == null)
                {
                    var options = new OidcClientOptions
                    {
                        Authority = DatevApis.AuhorityUri(m_useSandbox).ToString(),
                        ClientId = ClientId(m_useSandbox),
                        ClientSecret = ClientSecret(m_useSandbox),
                        RedirectUri = DatevConstants.RedirectURL,
                        PostLogoutRedirectUri = DatevConstants.RedirectURL,
                        Scope = m_useOfflineAccess ? Scopes + " " + OfflineAccessScope : Scopes,
                        Browser = m_browser
                    };
                    options.Policy.Discovery.AdditionalEndpointBaseAddresses = DatevApis.AdditionalEndpoints;
                    m_oidcClient = new OidcClient(options);
                }
                return m_oidcClient;
            }
        }

        /// <summary>
        /// Without offline access the refresh token lives for REFRESHTOKEN_LIFETIME; with it no
        /// end is known.
        /// </summary>
        private DateTime? RefreshExpiration()
        {
            return m_useOfflineAccess ? (DateTime?)null : DateTime.Now + DatevConstants.REFRESHTOKEN_LIFETIME;
        }

        /// <summary>
        /// Uses the given tokens for the following API requests.
        /// </summary>
        public void InitializeApiClient(string accessToken, string refreshToken)
        {
            m_accessToken = accessToken;
            m_refreshToken = refreshToken;
            if (m_apiClient == null)
                m_apiClient = new HttpClient();
        }

        /// <summary>
        /// Signs in through the browser, reads the user's name and stores the new tokens in the
        /// token safe.
        /// </summary>
        public async Task LoginRequest()
        {
            LoginResult result;
            try
            {
                result = await Oidc.LoginAsync(new IdentityModel.OidcClient.LoginRequest());
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
                m_messageHandler.SetMessage(String.Format(m_statusMessages.LOGIN_ERROR, ex.Message), Type.Error);
                throw new DatevException(DatevExceptionType.UnexpectedLoginError);
            }

            if (result.IsError)
            {
                Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, "Login: " + result.Error + " " + result.ErrorDescription);
                if (result.Error == BrowserResultType.UserCancel.ToString())
                {
                    m_messageHandler.SetMessage(m_statusMessages.LOGIN_WINDOW_CLOSED, Type.Error);
                    throw new DatevException(DatevExceptionType.LoginCancelled);
                }
                m_messageHandler.SetMessage(String.Format(m_statusMessages.LOGIN_ERROR, result.Error), Type.Error);
                throw new DatevException(DatevExceptionType.LoginFailed);
            }

            InitializeApiClient(result.AccessToken, result.RefreshToken);
            UserInfo userInfo = await GetUserInfo();

            // The name and the date are in place before SetToken, whose change event makes
            // listeners read them.
            m_tokenSafe.Name = userInfo.Name;
            m_tokenSafe.SetAuthentificationDate(result.AuthenticationTime?.LocalDateTime ?? DateTime.Now);
            m_tokenSafe.SetToken(result.AccessToken, result.RefreshToken, result.AccessTokenExpiration.LocalDateTime, RefreshExpiration(), false);

            var entries = new[]
            {
                new ProtocolEntryWrapper(DateTime.Now, m_statusMessages.NEW_CONNECTION_CREATED, "MelveVo", "", Type.Information),
                new ProtocolEntryWrapper(DateTime.Now, String.Format(m_statusMessages.LOGGED_IN_AS, userInfo.Name), "MelveVo", "", Type.Information)
            };
            ProtocolEntryWrapper.LogProtocolEntries(entries);
            m_messageHandler.AddProtocolEntries(entries);
        }

        private async Task<UserInfo> GetUserInfo()
        {
            UserInfoResponse response = await m_apiClient.GetUserInfoAsync(new UserInfoRequest
            {
                Address = Oidc.Options.ProviderInformation.UserInfoEndpoint,
                Token = m_accessToken
            });
            if (response.IsError)
            {
                Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, "UserInfo: " + response.Error);
                throw new DatevException(DatevExceptionType.UserInfoError);
            }

            UserInfo userInfo = JsonSerializer.Deserialize<UserInfo>(response.Raw);
            if (userInfo == null)
                throw new DatevException(DatevExceptionType.UserInfoNullError);
            return userInfo;
        }

        /// <summary>
        /// Ends the session at the login server in the browser; the caller deletes the tokens.
        /// </summary>
        public async Task DatevLogout()
        {
            LogoutResult result = await Oidc.LogoutAsync(new LogoutRequest());
            if (result.IsError)
                Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, "Logout: " + result.Error);
        }

        /// <summary>
        /// Trades the refresh token for new tokens. A refresh token the server no longer accepts
        /// (used or revoked) deletes the stored tokens.
        /// </summary>
        public async Task RefreshToken()
        {
            RefreshTokenResult result = await Oidc.RefreshTokenAsync(m_refreshToken);
            if (result.IsError)
            {
                Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, "Refresh: " + result.Error + " " + result.ErrorDescription);
                m_messageHandler.SetMessage(String.Format(m_statusMessages.REPEATED_LOGIN_UNSUCCESSFUL, result.Error), Type.Error);
                if (result.Error == OidcConstants.TokenErrors.InvalidGrant)
                {
                    m_tokenSafe.DeleteTokens();
                    throw new DatevException(DatevExceptionType.RefreshTokenAlreadyUsed);
                }
                throw new DatevException(DatevExceptionType.LoginFailed);
            }

            string refreshToken = result.RefreshToken ?? m_refreshToken;
            InitializeApiClient(result.AccessToken, refreshToken);
            m_tokenSafe.SetToken(result.AccessToken, refreshToken, result.AccessTokenExpiration.LocalDateTime, RefreshExpiration(), true);
        }

        /// <summary>
        /// Read from the token safe alone: connected while a refresh token is stored and not
        /// expired.
        /// </summary>
        public DatevConnectionStatus GetConnectionStatus(ITokenSafe tokenSafe)
        {
            var status = new DatevConnectionStatus(tokenSafe);
            status.IsConnected = !String.IsNullOrEmpty(tokenSafe.GetRefreshToken())
                && (status.RefreshTokenExpiration == null || status.RefreshTokenExpiration > DateTime.Now);
            status.AuthenticatedAs = tokenSafe.Name;
            return status;
        }

        public static bool RevokeAccessToken(bool useSandbox, string accessToken)
        {
            return RevokeAccess(useSandbox, accessToken, OidcConstants.TokenTypes.AccessToken);
        }

        public static bool RevokeRefreshToken(bool useSandbox, string refreshToken)
        {
            return RevokeAccess(useSandbox, refreshToken, OidcConstants.TokenTypes.RefreshToken);
        }

        /// <summary>
        /// Waits at most REVOKE_TIMEOUT_AFTER; false when the server refuses the revocation.
        /// </summary>
        private static bool RevokeAccess(bool useSandbox, string token, string tokenTypeHint)
        {
            using (var cancel = new CancellationTokenSource(DatevConstants.REVOKE_TIMEOUT_AFTER))
            {
                TokenRevocationResponse response;
                try
                {
                    response = Task.Run(() => RevokeAsync(useSandbox, token, tokenTypeHint, cancel.Token)).GetAwaiter().GetResult();
                }
                catch (DatevException)
                {
                    throw;
                }
                catch (OperationCanceledException ex)
                {
                    Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
                    throw new DatevException(cancel.IsCancellationRequested ? DatevExceptionType.RevokeTimedOut : DatevExceptionType.RevokeCancelled);
                }
                catch (Exception ex)
                {
                    Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
                    throw new DatevException(DatevExceptionType.UnexpectedRevokeError);
                }

                if (response.IsError)
                {
                    Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, "Revoke: " + response.Error);
                    return false;
                }
                return true;
            }
        }

        private static async Task<TokenRevocationResponse> RevokeAsync(bool useSandbox, string token, string tokenTypeHint, CancellationToken cancel)
        {
            using (var http = new HttpClient())
            {
                var discoveryRequest = new DiscoveryDocumentRequest { Address = DatevApis.AuhorityUri(useSandbox).ToString() };
                discoveryRequest.Policy.AdditionalEndpointBaseAddresses = DatevApis.AdditionalEndpoints;
                DiscoveryDocumentResponse discovery = await http.GetDiscoveryDocumentAsync(discoveryRequest, cancel);
                if (discovery.IsError)
                {
                    Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, "Revoke: " + discovery.Error);
                    throw new DatevException(DatevExceptionType.RevokeFailed);
                }

                return await http.RevokeTokenAsync(new TokenRevocationRequest
                {
                    Address = discovery.RevocationEndpoint,
                    ClientId = ClientId(useSandbox),
                    ClientSecret = ClientSecret(useSandbox),
                    Token = token,
                    TokenTypeHint = tokenTypeHint
                }, cancel);
            }
        }

        public async Task<DatevClient[]> GetClients()
        {
            var response = await SendAsync(() => new HttpRequestMessage(HttpMethod.Get, DatevApis.GetClientsUri(m_useSandbox)));
            return await ReadJson<DatevClient[]>(response, DatevExceptionType.UnknownError);
        }

        public async Task<DatevClientData> GetBasicData(string clientId)
        {
            var response = await SendAsync(() => new HttpRequestMessage(HttpMethod.Get, DatevApis.GetClientUri(m_useSandbox, clientId)));
            return await ReadJson<DatevClientData>(response, DatevExceptionType.UnknownError);
        }

        /// <summary>
        /// The period travels in uploadHelper; the caller checks the folder against the folder
        /// names the new job returns.
        /// </summary>
        public async Task<DatevDxsoJob> PostCreateJobId(string clientId, string bookingPeriod, string folderName, UploadHelper uploadHelper)
        {
            string body = JsonSerializer.Serialize(uploadHelper);
            var response = await SendAsync(() => new HttpRequestMessage(HttpMethod.Post, DatevApis.CreateJobIdUri(m_useSandbox, clientId))
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            });
            return await ReadJson<DatevDxsoJob>(response, DatevExceptionType.UnexpectedJobCreationError);
        }

        /// <summary>
        /// Sends the file from its current position as the "file" part of a form; the stream is
        /// read once and left open.
        /// </summary>
        public async Task PostFilesToJob(string clientId, string jobId, Stream fileContent, string fileName)
        {
            byte[] data;
            using (var buffer = new MemoryStream())
            {
                await fileContent.CopyToAsync(buffer);
                data = buffer.ToArray();
            }

            var response = await SendAsync(() =>
            {
                var file = new ByteArrayContent(data);
                file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                var form = new MultipartFormDataContent();
                form.Add(file, "file", fileName);
                return new HttpRequestMessage(HttpMethod.Post, DatevApis.GetFilesToJobUri(m_useSandbox, clientId, jobId)) { Content = form };
            });
            using (response)
                EnsureSuccess(response, DatevExceptionType.UnknownError);
        }

        /// <summary>
        /// Marks the job ready for processing. The response is handed back unchecked, with its
        /// text; the caller looks at the status code.
        /// </summary>
        public async Task<Tuple<HttpResponseMessage, string>> PutFinalizeJob(string clientId, string jobId)
        {
            string body = JsonSerializer.Serialize(new DatevPutFinalizer { IsReady = true });
            var response = await SendAsync(() => new HttpRequestMessage(HttpMethod.Put, DatevApis.GetJobIdUri(m_useSandbox, clientId, jobId))
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            });
            string text = await response.Content.ReadAsStringAsync();
            return Tuple.Create(response, text);
        }

        public async Task<DatevProcessStatus> GetProcessStatus(string clientId, string jobId)
        {
            var response = await SendAsync(() => new HttpRequestMessage(HttpMethod.Get, DatevApis.GetJobIdUri(m_useSandbox, clientId, jobId)));
            return await ReadJson<DatevProcessStatus>(response, DatevExceptionType.UnexpectedStatusError);
        }

        public async Task<DatevProtocolEntry[]> GetProtocolEntries(string clientId, string jobId)
        {
            var response = await SendAsync(() => new HttpRequestMessage(HttpMethod.Get, DatevApis.GetProtocolUri(m_useSandbox, clientId, jobId)));
            return await ReadJson<DatevProtocolEntry[]>(response, DatevExceptionType.UnknownError);
        }

        /// <summary>
        /// Refreshes the tokens first when the access token has run out, and once more when the
        /// server answers 401; the request is built anew for the second try.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage> createRequest)
        {
            if (m_tokenSafe.GetAccessExpiration() <= DateTime.Now)
                await RefreshToken();

            HttpResponseMessage response = await m_apiClient.SendAsync(Authorize(createRequest()));
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Dispose();
                await RefreshToken();
                response = await m_apiClient.SendAsync(Authorize(createRequest()));
            }
            return response;
        }

        private HttpRequestMessage Authorize(HttpRequestMessage request)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", m_accessToken);
            request.Headers.Add(ClientIdHeader, ClientId(m_useSandbox));
            return request;
        }

        private async Task<T> ReadJson<T>(HttpResponseMessage response, DatevExceptionType otherError)
        {
            using (response)
            {
                EnsureSuccess(response, otherError);
                string json = await response.Content.ReadAsStringAsync();
                return String.IsNullOrEmpty(json) ? default(T) : JsonSerializer.Deserialize<T>(json);
            }
        }

        /// <summary>
        /// Turns an error status into a message for the user and a DatevException that carries
        /// the status code and its text.
        /// </summary>
        private void EnsureSuccess(HttpResponseMessage response, DatevExceptionType otherError)
        {
            if (response.IsSuccessStatusCode)
                return;

            int code = (int)response.StatusCode;
            var details = new Dictionary<string, string>
            {
                [DatevExceptionDetails.HTTP_CODE] = code.ToString(),
                [DatevExceptionDetails.HTTP_CODE_TEXT] = response.ReasonPhrase
            };
            Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, String.Format("{0} {1}: {2} {3}",
                response.RequestMessage?.Method, response.RequestMessage?.RequestUri, code, response.ReasonPhrase));

            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    m_messageHandler.SetMessage(String.Format(m_statusMessages.LOGIN_ERROR, response.ReasonPhrase), Type.Error);
                    throw new DatevException(DatevExceptionType.LoginFailed, details);
                case HttpStatusCode.Forbidden:
                    m_messageHandler.SetMessage(m_statusMessages.MISSING_PERMISSION, Type.Error);
                    throw new DatevException(DatevExceptionType.MissingPermission, details);
                case HttpStatusCode.NotFound:
                    m_messageHandler.SetMessage(m_statusMessages.RESOURCE_NOT_FOUND, Type.Error);
                    throw new DatevException(DatevExceptionType.RequestedResourceNotFound, details);
                case HttpStatusCode.ServiceUnavailable:
                    m_messageHandler.SetMessage(m_statusMessages.SERVICE_UNAVAILABLE, Type.Error);
                    throw new DatevException(DatevExceptionType.ServiceUnavailable, details);
                default:
                    m_messageHandler.SetMessage(String.Format(m_statusMessages.UNKOWN_ERRORCODE, code), Type.Error);
                    throw new DatevException(otherError, details);
            }
        }
    }
}
