using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using MelnoTec.Common;
using MelnoTec.DATEVconnect;
using MelnoTec.DMS;

namespace TorroNix.DatevExport
{
    /// <summary>
    /// The DATEV online tokens of this Windows user: kept in datev_token.xml in the client's
    /// configuration folder, the tokens encrypted for the current user (DPAPI). Public: XmlSerializer
    /// writes only public types (its Data).
    /// </summary>
    public class TokenSafe : ITokenSafe, IDisposable
    {
        /// <summary>
        /// The file's shape. The tokens are held sealed, as Base64 of DPAPI bytes, while the names
        /// and dates are plain text.
        /// </summary>
        public class Data
        {
            public string AccessToken, RefreshToken, Name;
            public DateTime? AccessExpiration, RefreshExpiration, AuthentificationDate;
        }

        private readonly object sync = new object();
        private Data data;
        private static string FileName => Path.Combine(Globals.ConfigFilePath, "datev_token.xml");

        public event EventHandler TokenChange;

        public TokenSafe()
        {
            // A missing or unreadable file is logged and gives an empty Data, so the constructor
            // does not throw on a bad file.
            try { if (File.Exists(FileName)) using (var s = File.OpenRead(FileName)) data = (Data)new XmlSerializer(typeof(Data)).Deserialize(s); }
            catch (Exception ex) { Logging.WriteException(ex); }
            data = data ?? new Data();
        }

        public byte[] Protect(byte[] bytes) => ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);
        public byte[] Unprotect(byte[] bytes) => ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
        /// <summary>
        /// Null stays null. The sealed text can only be opened by the same Windows user.
        /// </summary>
        private string Seal(string s) => s == null ? null : Convert.ToBase64String(Protect(Encoding.UTF8.GetBytes(s)));
        /// <summary>
        /// Returns null for text that cannot be decoded or unprotected, such as another user's file
        /// or a damaged value.
        /// </summary>
        private string Open(string s)
        {
            try { return s == null ? null : Encoding.UTF8.GetString(Unprotect(Convert.FromBase64String(s))); }
            catch (Exception ex) { Logging.WriteException(ex); return null; }
        }

        /// <summary>
        /// Editing and writing under one lock keeps two changes from interleaving in the file. A
        /// failed write is only logged, and the change stays in memory.
        /// </summary>
        private void Change(Action<Data> change)
        {
            lock (sync)
            {
                change(data);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                    using (var s = File.Create(FileName)) new XmlSerializer(typeof(Data)).Serialize(s, data);
                }
                catch (Exception ex) { Logging.WriteException(ex); }
            }
            // Raised outside the lock, and raised even when the write failed.
            TokenChange?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The authentication date is set only on a fresh sign-in. A refresh keeps it.
        /// </summary>
        public void SetToken(string accessTokenName, string refreshTokenName, DateTime expirationAT, DateTime? expirationRT, bool isRefresh)
            => Change(d => { d.AccessToken = Seal(accessTokenName); d.RefreshToken = Seal(refreshTokenName); d.AccessExpiration = expirationAT; d.RefreshExpiration = expirationRT; if (!isRefresh) d.AuthentificationDate = DateTime.Now; });
        public void SetExpirationDates(DateTime expirationAT, DateTime? expirationRT) => Change(d => { d.AccessExpiration = expirationAT; d.RefreshExpiration = expirationRT; });
        public DateTime? GetRefreshExpiration() => data.RefreshExpiration;
        public DateTime? GetAuthentificationDate() => data.AuthentificationDate;
        public DateTime? GetAccessExpiration() => data.AccessExpiration;
        public void SetAuthentificationDate(DateTime? authTime) => Change(d => d.AuthentificationDate = authTime);
        public string GetAccessToken() => Open(data.AccessToken);
        public string GetRefreshToken() => Open(data.RefreshToken);
        public string Name { get => data.Name; set => Change(d => d.Name = value); }
        public void DeleteTokens() => Change(d => { d.AccessToken = d.RefreshToken = d.Name = null; d.AccessExpiration = d.RefreshExpiration = d.AuthentificationDate = null; });
        /// <summary>
        /// Only drops the handlers; the stored tokens stay.
        /// </summary>
        public void Dispose() => TokenChange = null;
    }
}
