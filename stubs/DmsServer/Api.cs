// Stand-in for the DMS server (not the real server): the calls the DMS client makes for logging in
// and out, and the session's notification socket, answered from and applied to the Store. The
// file system, metadata, permission and search calls are in Api.Files.cs, the server's
// configuration, user management and named locks in Api.Config.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using OtpNet;
using StandInServer;

namespace DmsServer
{
    internal partial class Api
    {
        private readonly Store m_store;

        public Api(Store store)
        {
            m_store = store;
        }

        /// <summary>
        /// The session's notification socket: answers the client's pings and stays open, so that
        /// changes to the entries reach the client, until either side closes it.
        /// </summary>
        public bool TryServeSocket(Request req, Stream stream, ConnectionReader reader)
        {
            var args = req.Match("GET", "dms/core/socket/*/notifications");
            if (args == null || !WebSocketChannel.IsUpgrade(req))
                return false;
            Session session;
            lock (m_store.SyncRoot)
                session = m_store.Sessions.FirstOrDefault(s => s.Id == args[0]);
            if (session == null)
            {
                new Reply { Status = 401, Type = RequestResultType.NotAuthenticated }.Write(stream);
                return true;
            }
            var channel = WebSocketChannel.Accept(req, stream, reader);
            lock (m_store.SyncRoot)
                session.Notifications = channel;
            try
            {
                string text;
                while ((text = channel.ReceiveText()) != null)
                {
                    if (Json.Deserialize<SocketMessage>(text)?.Type == "Ping")
                        channel.SendText(Json.Serialize(new SocketMessage { Type = "Pong" }));
                }
            }
            finally
            {
                lock (m_store.SyncRoot)
                {
                    if (session.Notifications == channel)
                        session.Notifications = null;
                }
            }
            return true;
        }

        public Reply Handle(Request req)
        {
            lock (m_store.SyncRoot)
            {
                var body = Body(req);
                if (req.Match("GET", "server") != null)
                    return ServerInformation();
                if (req.Match("POST", "server/Login") != null)
                    return Login(req, body);
                if (req.Match("POST", "server/LoginChallengeResponse") != null)
                    return LoginChallengeResponse(body);
                if (req.Match("POST", "server/ChangePassword") != null)
                    return ChangePassword(req, body);

                var auth = req.Header("Authorization");
                var token = auth != null && auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
                var session = m_store.Sessions.FirstOrDefault(s => s.Token == token);
                if (session == null)
                    return Reply.Error(RequestResultType.NotAuthenticated);

                if (req.Match("GET", "server/Disconnect") != null)
                    return Disconnect(session);
                if (req.Match("GET", "dms/Core/GetServerInformation") != null)
                    return Reply.Ok(new
                    {
                        states = new[]
                        {
                            new { name = "Sessions", currentValue = m_store.Sessions.Count.ToString(), allowedValue = "" },
                            new { name = "Users", currentValue = m_store.Users.Count.ToString(), allowedValue = "" },
                        },
                        impersonalisationTokens = new object[0],
                        configuration = Configuration(),
                    });
                return HandleConfig(req, body, session) ?? HandleFiles(req, body, session) ?? new Reply { Status = 404, Type = RequestResultType.InvalidRequest };
            }
        }

        private static JsonElement Body(Request req)
        {
            if (req.Body.Length == 0 || req.Header("Content-Type")?.StartsWith("application/json") != true)
                return default;
            using (var doc = JsonDocument.Parse(req.BodyText))
                return doc.RootElement.Clone();
        }

        #region Login

        private Reply ServerInformation()
        {
            var reply = Reply.Ok(new
            {
                id = m_store.ServerId,
                version = m_store.Version,
                minServerAPI = m_store.MinApi,
                maxServerAPI = m_store.MaxApi,
                loginFeatures = m_store.ChallengeResponseLogin ? ServerLoginFeatures.ChallengeResponseLogin : ServerLoginFeatures.Unknown,
                serverName = m_store.ServerName,
            });
            AddChallenge(reply);
            return reply;
        }

        /// <summary>A fresh challenge for the next challenge-response login, in the LoginChallenge header.</summary>
        private void AddChallenge(Reply reply)
        {
            if (!m_store.ChallengeResponseLogin)
                return;
            var challenge = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(challenge);
            var text = Convert.ToBase64String(challenge);
            m_store.OpenChallenges.Add(text);
            reply.Headers["LoginChallenge"] = text;
        }

        private static Reply LoginError(LoginResultType type, SecondFactorInfo info = null, PasswordPolicy policy = null) =>
            Reply.Error(RequestResultType.LoginError, 0, null, new LoginResult { Result = type, SecondFactorInfo = info, PasswordPolicy = policy });

        private Reply Login(Request req, JsonElement body)
        {
            if (!ApiMatches(body, out var api))
                return LoginError(LoginResultType.InvalidClientVersion);
            // A first attempt without a name (no key for a challenge-response login): the client asks for the credentials.
            if (string.IsNullOrEmpty(body.Str("user")))
                return LoginError(LoginResultType.AuthentificationRequired);
            var user = m_store.FindUser(body.Str("user"));
            if (user == null || user.Password != body.Str("password"))
                return LoginError(LoginResultType.WrongUsernameOrPassword);
            if (user.Disabled)
                return LoginError(LoginResultType.AccountDisabled);
            if (user.Locked)
                return LoginError(LoginResultType.LockedTemporarily);
            var saveCR = Json.Deserialize<ChallengeResponseData>(body.Get("saveCR"));
            var refused = CheckSecondFactor(user, req.Header("SecondFactor"), saveCR?.DeviceId, body.Bool("trustDevice"));
            if (refused != null)
                return refused;
            // The client asks to log in by challenge and response next time: its public key is kept.
            if (m_store.ChallengeResponseLogin && saveCR?.PublicKey != null && saveCR.KeyId != null)
                m_store.Keys[saveCR.KeyId] = new SavedKey { User = user, Key = Pem.ParseRsaPublicKey(saveCR.PublicKey) };
            return Reply.Ok(SessionResult(NewSession(user), api));
        }

        /// <summary>
        /// A login without password: the client signs the challenge it was given with the key it
        /// registered at an earlier login (RSA over the SHA-512 of the challenge).
        /// </summary>
        private Reply LoginChallengeResponse(JsonElement body)
        {
            if (!ApiMatches(body, out var api))
                return LoginError(LoginResultType.InvalidClientVersion);
            var challenge = body.Bytes("challange");
            if (challenge == null || !m_store.OpenChallenges.Remove(Convert.ToBase64String(challenge)))
            {
                var reply = LoginError(LoginResultType.InvalidChallenge);
                AddChallenge(reply);
                return reply;
            }
            var keyId = body.Str("keyId");
            var response = body.Bytes("response");
            if (keyId == null || response == null || !m_store.Keys.TryGetValue(keyId, out var key) || key.User.Disabled)
                return LoginError(LoginResultType.InvalidCredentials);
            using (var rsa = new RSACryptoServiceProvider())
            using (var sha = SHA512.Create())
            {
                rsa.ImportParameters(key.Key);
                if (!rsa.VerifyHash(sha.ComputeHash(challenge), CryptoConfig.MapNameToOID("SHA512"), response))
                    return LoginError(LoginResultType.InvalidCredentials);
            }
            return Reply.Ok(SessionResult(NewSession(key.User), api));
        }

        private Reply ChangePassword(Request req, JsonElement body)
        {
            if (!ApiMatches(body, out var api))
                return LoginError(LoginResultType.InvalidClientVersion);
            var user = m_store.FindUser(body.Str("user"));
            if (user == null || user.Password != body.Str("oldPassword"))
                return LoginError(LoginResultType.WrongUsernameOrPassword);
            if (user.Disabled)
                return LoginError(LoginResultType.AccountDisabled);
            var saveCR = Json.Deserialize<ChallengeResponseData>(body.Get("saveCR"));
            var refused = CheckSecondFactor(user, req.Header("SecondFactor"), saveCR?.DeviceId, body.Bool("trustDevice"));
            if (refused != null)
                return refused;
            var newPassword = body.Str("newPassword") ?? "";
            var policy = m_store.Policy(user);
            if (newPassword.Length < policy.MinLength)
                return LoginError(LoginResultType.PasswordTooShort, policy: policy);
            if (newPassword == user.Password)
                return LoginError(LoginResultType.RecentlyUsed);
            user.Password = newPassword;

            // A session of the same user goes on with its token; otherwise the change logs in.
            var auth = req.Header("Authorization");
            var session = m_store.Sessions.FirstOrDefault(s => auth == "Bearer " + s.Token && s.User == user);
            var result = SessionResult(session ?? NewSession(user), api);
            if (session != null)
                result.Token = null;
            return Reply.Ok(result);
        }

        private bool ApiMatches(JsonElement body, out uint api)
        {
            uint min = (uint)body.Num("minServerAPI"), max = (uint)body.Num("maxServerAPI");
            api = Math.Min(max, m_store.MaxApi);
            return max >= m_store.MinApi && min <= m_store.MaxApi;
        }

        /// <summary>
        /// Null when the user needs no second factor, passed it or trusts the device; else the
        /// LoginError asking for it. A user without a key yet gets one handed out, which the first
        /// right code confirms.
        /// </summary>
        private Reply CheckSecondFactor(User user, string code, string deviceId, bool trustDevice)
        {
            if (!user.SecondFactorRequired || (deviceId != null && user.TrustedDevices.Contains(deviceId)))
                return null;
            if (user.SecondFactorKey == null)
            {
                if (user.PendingSecondFactorKey == null)
                    user.PendingSecondFactorKey = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
                var info = new SecondFactorInfo
                {
                    Key = user.PendingSecondFactorKey,
                    Url = "otpauth://totp/" + Uri.EscapeDataString(m_store.ServerName) + ":" + Uri.EscapeDataString(user.Name) + "?secret=" + user.PendingSecondFactorKey,
                    UserName = user.Name,
                    UserDisplayName = user.DisplayName,
                };
                if (string.IsNullOrEmpty(code))
                    return LoginError(LoginResultType.InitSecondFactor, info);
                if (!ValidCode(user.PendingSecondFactorKey, code))
                    return LoginError(LoginResultType.InvalidSecondFactor, info);
                user.SecondFactorKey = user.PendingSecondFactorKey;
                user.PendingSecondFactorKey = null;
            }
            else if (string.IsNullOrEmpty(code))
                return LoginError(LoginResultType.SecondFactorRequired);
            else if (!ValidCode(user.SecondFactorKey, code))
                return LoginError(LoginResultType.InvalidSecondFactor);
            if (trustDevice && deviceId != null)
                user.TrustedDevices.Add(deviceId);
            return null;
        }

        private static bool ValidCode(string key, string code) =>
            new Totp(Base32Encoding.ToBytes(key)).VerifyTotp(code, out _, VerificationWindow.RfcSpecifiedNetworkDelay);

        private Session NewSession(User user)
        {
            var session = new Session { Id = Guid.NewGuid().ToString(), Token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"), User = user };
            m_store.Sessions.Add(session);
            return session;
        }

        private LoginResult SessionResult(Session session, uint api) => new LoginResult
        {
            Result = LoginResultType.Ok,
            ServerAPIVersion = api,
            SessionId = session.Id,
            ServerUserId = session.User.Id,
            Configuration = Configuration(),
            PluginConfiguration = m_store.PluginConfiguration.ToArray(),
            PluginConfig = m_store.PluginConfiguration.ToArray(),
            ServerClientName = m_store.ServerName,
            SessionUserName = session.User.Name,
            SessionUserDisplayName = session.User.DisplayName,
            ClientConfiguration = "",
            MailConfiguration = OutgoingMail(),
            Token = session.Token,
        };

        private ServerConfiguration Configuration() => new ServerConfiguration
        {
            DisplayedVersionFields = m_store.DisplayedVersionFields,
            DefaultVersionIncrement = m_store.DefaultVersionIncrement,
            ArchiveTimespans = m_store.ArchiveTimespans.ToArray(),
            Permissions = m_store.Permissions.ToArray(),
            Configuration = new Dictionary<string, string>(m_store.Settings),
        };

        /// <summary>Ends the session: its session locks go, and so does its notification socket.</summary>
        private Reply Disconnect(Session session)
        {
            m_store.Sessions.Remove(session);
            foreach (var locks in new[] { m_store.NamedLocks, m_store.CustomLocks })
                foreach (var name in locks.Where(l => l.Value.SessionId == session.Id).Select(l => l.Key).ToList())
                    locks.Remove(name);
            foreach (var e in m_store.Entries.Values.Where(e => e.Lock?.SessionId == session.Id && e.Lock.Flags.HasFlag(LockFlags.SessionLock)).ToList())
            {
                e.Lock = null;
                Notify(NotificationType.FSEntryLockChanged, e);
            }
            try
            {
                session.Notifications?.Close();
            }
            catch (IOException)
            {
            }
            return Reply.Ok();
        }

        #endregion
    }

    /// <summary>Reading values out of a request body.</summary>
    internal static class JsonExt
    {
        public static JsonElement Get(this JsonElement element, string name) =>
            element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null ? value : default;

        public static string Str(this JsonElement element, string name) => element.Get(name) is var value && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

        public static long Num(this JsonElement element, string name) => element.Get(name) is var value && value.ValueKind == JsonValueKind.Number ? value.GetInt64() : 0;

        public static bool Bool(this JsonElement element, string name) => element.Get(name).ValueKind == JsonValueKind.True;

        public static byte[] Bytes(this JsonElement element, string name) => element.Str(name) is string text ? Convert.FromBase64String(text) : null;

        public static string[] Strs(this JsonElement element, string name) =>
            element.Get(name) is var value && value.ValueKind == JsonValueKind.Array ? value.EnumerateArray().Select(x => x.GetString()).ToArray() : new string[0];
    }

    /// <summary>The RSA public key a client registers, PEM (SubjectPublicKeyInfo or PKCS#1).</summary>
    internal static class Pem
    {
        public static RSAParameters ParseRsaPublicKey(string pem)
        {
            var der = Convert.FromBase64String(string.Concat(pem.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("-----"))));
            int pos = 0;
            Enter(der, ref pos, 0x30);
            if (der[pos] == 0x30)
            {
                pos += Enter(der, ref pos, 0x30);   // algorithm identifier
                Enter(der, ref pos, 0x03);
                pos++;                              // unused bits of the bit string
                Enter(der, ref pos, 0x30);
            }
            var modulus = Integer(der, ref pos);
            var exponent = Integer(der, ref pos);
            return new RSAParameters { Modulus = modulus, Exponent = exponent };
        }

        /// <summary>Steps over a tag and its length; returns the length.</summary>
        private static int Enter(byte[] der, ref int pos, byte tag)
        {
            if (der[pos++] != tag)
                throw new FormatException("Unexpected DER tag.");
            int len = der[pos++];
            if ((len & 0x80) != 0)
            {
                int lengthBytes = len & 0x7F;
                len = 0;
                for (int i = 0; i < lengthBytes; i++)
                    len = (len << 8) | der[pos++];
            }
            return len;
        }

        private static byte[] Integer(byte[] der, ref int pos)
        {
            int len = Enter(der, ref pos, 0x02);
            int skip = der[pos] == 0 ? 1 : 0;   // sign byte
            var value = der.Skip(pos + skip).Take(len - skip).ToArray();
            pos += len;
            return value;
        }
    }
}
