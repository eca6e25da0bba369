// Stand-in for the DATEV services that 015 MelnoTec.DATEVconnect talks to: the DATEV login (OpenID
// Connect: discovery, keys, authorize, token, userinfo, revoke, end session) and the accounting
// dxso-jobs API (JobsApi.cs), on an HttpListener at 127.0.0.1. It shows no login page: authorize signs
// in the one configured user at once and redirects back. Written from 015's callers, not from
// DATEV's service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace DatevServer
{
    public partial class DatevServer : IDisposable
    {
        private class Grant
        {
            public string ClientId;
            public string RedirectUri;
            public string CodeChallenge;
            public string Nonce;
            public string Scope;
            public DateTime AuthTime;
        }

        private class IssuedToken
        {
            public string ClientId;
            public DateTime Expires;
            public bool Revoked;
            public DateTime AuthTime;
            public string Scope;
        }

        private readonly HttpListener m_listener = new HttpListener();
        private readonly RSA m_key = RSA.Create();
        private readonly object m_lock = new object();
        private readonly Dictionary<string, Grant> m_codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, IssuedToken> m_accessTokens = new Dictionary<string, IssuedToken>();
        private readonly Dictionary<string, IssuedToken> m_refreshTokens = new Dictionary<string, IssuedToken>();

        public DatevServerOptions Options { get; }

        /// <summary>
        /// http://127.0.0.1:port, without a trailing slash.
        /// </summary>
        public string BaseAddress => "http://127.0.0.1:" + Options.Port;

        public DatevServer(DatevServerOptions options)
        {
            Options = options;
            foreach (Client client in options.Clients)
            {
                if (String.IsNullOrEmpty(client.Id))
                    client.Id = client.ConsultantNumber + "-" + client.ClientNumber;
            }
        }

        public void Start()
        {
            m_listener.Prefixes.Add(BaseAddress + "/");
            m_listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            if (m_listener.IsListening)
                m_listener.Stop();
            m_listener.Close();
        }

        private async Task Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2 && (parts[0] == "openid" || parts[0] == "openidsandbox"))
                    HandleLogin(context, "/" + parts[0], String.Join("/", parts.Skip(1)));
                else if (parts.Length >= 3 && (parts[0] == "platform" || parts[0] == "platform-sandbox") && parts[1] == "v2" && parts[2] == "clients")
                    HandleJobsApi(context, parts.Skip(3).Select(Uri.UnescapeDataString).ToArray());
                else
                    Reply(context, 404, new { error = "not_found" });
            }
            catch (Exception ex)
            {
                try { Reply(context, 500, new { error = "server_error", error_description = ex.Message }); } catch (Exception) { }
            }
        }

        private void HandleLogin(HttpListenerContext context, string prefix, string endpoint)
        {
            string issuer = BaseAddress + prefix;
            switch (endpoint)
            {
                case ".well-known/openid-configuration":
                    Reply(context, 200, new Dictionary<string, object>
                    {
                        ["issuer"] = issuer,
                        ["authorization_endpoint"] = issuer + "/authorize",
                        ["token_endpoint"] = issuer + "/token",
                        ["userinfo_endpoint"] = issuer + "/userinfo",
                        ["revocation_endpoint"] = issuer + "/revoke",
                        ["end_session_endpoint"] = issuer + "/endsession",
                        ["jwks_uri"] = issuer + "/jwks",
                        ["response_types_supported"] = new[] { "code" },
                        ["subject_types_supported"] = new[] { "public" },
                        ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                        ["code_challenge_methods_supported"] = new[] { "S256" },
                        ["token_endpoint_auth_methods_supported"] = new[] { "client_secret_basic", "client_secret_post" }
                    });
                    break;
                case "jwks":
                    RSAParameters key = m_key.ExportParameters(false);
                    Reply(context, 200, new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = "stand-in", n = Base64Url(key.Modulus), e = Base64Url(key.Exponent) } } });
                    break;
                case "authorize":
                    Authorize(context);
                    break;
                case "token":
                    Token(context, issuer);
                    break;
                case "userinfo":
                    UserInfo(context);
                    break;
                case "revoke":
                    Revoke(context);
                    break;
                case "endsession":
                    EndSession(context);
                    break;
                default:
                    Reply(context, 404, new { error = "not_found" });
                    break;
            }
        }

        /// <summary>
        /// Signs in the configured user at once and sends the browser back with a one-time code.
        /// </summary>
        private void Authorize(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            string redirectUri = query["redirect_uri"];
            // Only the one configured client is known, and redirect_uri is taken as sent with no
            // check against registered addresses, where an OpenID Connect provider must match it
            // exactly to a registered one.
            if (String.IsNullOrEmpty(redirectUri) || query["client_id"] != Options.ClientId)
            {
                Reply(context, 400, new { error = "invalid_request", error_description = "unknown client or no redirect_uri" });
                return;
            }

            string error = null;
            if (query["response_type"] != "code")
                error = "unsupported_response_type";
            else if (String.IsNullOrEmpty(query["code_challenge"]) || query["code_challenge_method"] != "S256")
                error = "invalid_request";
            else if (!(query["scope"] ?? "").Split(' ').Contains("openid"))
                error = "invalid_scope";

            string result;
            if (error != null)
            {
                result = "error=" + error;
            }
            else
            {
                string code = NewToken();
                lock (m_lock)
                {
                    m_codes[code] = new Grant
                    {
                        ClientId = query["client_id"],
                        RedirectUri = redirectUri,
                        CodeChallenge = query["code_challenge"],
                        Nonce = query["nonce"],
                        Scope = query["scope"],
                        AuthTime = DateTime.UtcNow
                    };
                }
                result = "code=" + Uri.EscapeDataString(code);
            }
            if (query["state"] != null)
                result += "&state=" + Uri.EscapeDataString(query["state"]);

            Redirect(context, redirectUri + (redirectUri.Contains("?") ? "&" : "?") + result);
        }

        private void Token(HttpListenerContext context, string issuer)
        {
            Dictionary<string, string> form = ReadForm(context);
            if (!IsClient(context, form))
            {
                Reply(context, 401, new { error = "invalid_client" });
                return;
            }

            Grant grant = null;
            IssuedToken previous = null;
            lock (m_lock)
            {
                switch (Get(form, "grant_type"))
                {
                    case "authorization_code":
                        string code = Get(form, "code") ?? "";
                        if (m_codes.TryGetValue(code, out grant))
                            m_codes.Remove(code);
                        // The code is used up even when the rest of the request is wrong.
                        if (grant == null || grant.RedirectUri != Get(form, "redirect_uri")
                            || grant.CodeChallenge != Base64Url(Sha256(Get(form, "code_verifier") ?? "")))
                            grant = null;
                        break;
                    case "refresh_token":
                        string refreshToken = Get(form, "refresh_token") ?? "";
                        if (m_refreshTokens.TryGetValue(refreshToken, out previous) && !previous.Revoked && previous.Expires > DateTime.UtcNow)
                        {
                            // Each refresh token is good for one refresh: the new one replaces it.
                            previous.Revoked = true;
                            grant = new Grant { ClientId = previous.ClientId, AuthTime = previous.AuthTime, Scope = previous.Scope };
                        }
                        break;
                    default:
                        Reply(context, 400, new { error = "unsupported_grant_type" });
                        return;
                }
            }
            if (grant == null || grant.ClientId != Options.ClientId)
            {
                Reply(context, 400, new { error = "invalid_grant" });
                return;
            }

            Reply(context, 200, IssueTokens(grant, issuer, previous == null));
        }

        private Dictionary<string, object> IssueTokens(Grant grant, string issuer, bool withIdToken)
        {
            string accessToken = NewToken();
            string refreshToken = NewToken();
            bool offline = (grant.Scope ?? "").Split(' ').Contains("offline_access");
            lock (m_lock)
            {
                m_accessTokens[accessToken] = new IssuedToken { ClientId = grant.ClientId, AuthTime = grant.AuthTime, Scope = grant.Scope, Expires = DateTime.UtcNow + Options.AccessTokenLifetime };
                m_refreshTokens[refreshToken] = new IssuedToken { ClientId = grant.ClientId, AuthTime = grant.AuthTime, Scope = grant.Scope, Expires = DateTime.UtcNow + (offline ? TimeSpan.FromDays(730) : TimeSpan.FromHours(11)) };
            }

            var reply = new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = (int)Options.AccessTokenLifetime.TotalSeconds,
                ["refresh_token"] = refreshToken,
                ["scope"] = grant.Scope
            };
            if (withIdToken)
            {
                long now = UnixTime(DateTime.UtcNow);
                var claims = new Dictionary<string, object>
                {
                    ["iss"] = issuer,
                    ["sub"] = Options.UserSub,
                    ["aud"] = grant.ClientId,
                    ["iat"] = now,
                    ["exp"] = now + 3600,
                    ["auth_time"] = UnixTime(grant.AuthTime),
                    ["name"] = UserName
                };
                if (grant.Nonce != null)
                    claims["nonce"] = grant.Nonce;
                reply["id_token"] = SignJwt(claims);
            }
            return reply;
        }

        private string UserName => Options.UserGivenName + " " + Options.UserFamilyName;

        private void UserInfo(HttpListenerContext context)
        {
            if (FindAccessToken(context) == null)
            {
                Reply(context, 401, new { error = "invalid_token" });
                return;
            }
            Reply(context, 200, new Dictionary<string, object>
            {
                ["sub"] = Options.UserSub,
                ["name"] = UserName,
                ["given_name"] = Options.UserGivenName,
                ["family_name"] = Options.UserFamilyName
            });
        }

        /// <summary>
        /// Revokes an access or refresh token of the calling app; an unknown token is no error.
        /// </summary>
        private void Revoke(HttpListenerContext context)
        {
            Dictionary<string, string> form = ReadForm(context);
            if (!IsClient(context, form))
            {
                Reply(context, 401, new { error = "invalid_client" });
                return;
            }
            string token = Get(form, "token") ?? "";
            lock (m_lock)
            {
                if (m_accessTokens.TryGetValue(token, out IssuedToken issued) || m_refreshTokens.TryGetValue(token, out issued))
                {
                    if (issued.ClientId == Options.ClientId)
                        issued.Revoked = true;
                }
            }
            Reply(context, 200, null);
        }

        private void EndSession(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            string target = query["post_logout_redirect_uri"];
            if (String.IsNullOrEmpty(target))
            {
                Reply(context, 200, null);
                return;
            }
            if (query["state"] != null)
                target += (target.Contains("?") ? "&" : "?") + "state=" + Uri.EscapeDataString(query["state"]);
            Redirect(context, target);
        }

        /// <summary>
        /// The app's credentials, from the Basic header or the form.
        /// </summary>
        private bool IsClient(HttpListenerContext context, Dictionary<string, string> form)
        {
            string clientId = Get(form, "client_id");
            string secret = Get(form, "client_secret");
            string header = context.Request.Headers["Authorization"];
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                // A Basic header that is not valid Base64 throws here and ends as a 500 from
                // Handle, where an OAuth token endpoint answers 401 invalid_client.
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
                clientId = Uri.UnescapeDataString(pair[0].Replace('+', ' '));
                secret = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : null;
            }
            return clientId == Options.ClientId && secret == Options.ClientSecret;
        }

        /// <summary>
        /// The valid access token of the request's Bearer header, or null.
        /// </summary>
        private IssuedToken FindAccessToken(HttpListenerContext context)
        {
            string header = context.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            lock (m_lock)
            {
                if (m_accessTokens.TryGetValue(header.Substring(7).Trim(), out IssuedToken token) && !token.Revoked && token.Expires > DateTime.UtcNow)
                    return token;
            }
            return null;
        }

        private string SignJwt(Dictionary<string, object> claims)
        {
            string header = Base64Url(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { alg = "RS256", typ = "JWT", kid = "stand-in" })));
            string payload = Base64Url(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(claims)));
            byte[] signature = m_key.SignData(Encoding.ASCII.GetBytes(header + "." + payload), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return header + "." + payload + "." + Base64Url(signature);
        }

        private static Dictionary<string, string> ReadForm(HttpListenerContext context)
        {
            var form = new Dictionary<string, string>();
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameValue = pair.Split(new[] { '=' }, 2);
                form[Uri.UnescapeDataString(nameValue[0].Replace('+', ' '))] = nameValue.Length > 1 ? Uri.UnescapeDataString(nameValue[1].Replace('+', ' ')) : "";
            }
            return form;
        }

        private static string Get(Dictionary<string, string> form, string name)
        {
            return form.TryGetValue(name, out string value) ? value : null;
        }

        private static void Redirect(HttpListenerContext context, string location)
        {
            context.Response.StatusCode = 302;
            context.Response.RedirectLocation = location;
            context.Response.Close();
        }

        private static void Reply(HttpListenerContext context, int status, object body, string location = null)
        {
            context.Response.StatusCode = status;
            if (location != null)
                context.Response.Headers["Location"] = location;
            if (body != null)
            {
                byte[] data = JsonSerializer.SerializeToUtf8Bytes(body);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
            context.Response.Close();
        }

        private static string NewToken()
        {
            byte[] data = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(data);
            return Base64Url(data);
        }

        private static byte[] Sha256(string text)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.ASCII.GetBytes(text));
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static long UnixTime(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
