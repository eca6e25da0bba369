/*
 * Declares storage for an access and refresh token pair, including expiration dates, an
 * authentication date, byte Protect/Unprotect, deletion and a TokenChange event.
 */
using System;
using System.Reflection;

namespace MelnoTec.DATEVconnect
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public interface ITokenSafe
    {
        byte[] Protect(byte[] data);
        byte[] Unprotect(byte[] data);

        /// <summary>
        /// Only the access expiration is required; the refresh expiration is nullable here, as are
        /// the getters for both dates and the authentication date.
        /// </summary>
        void SetToken(string accessTokenName, string refreshTokenName, DateTime expirationAT, DateTime? expirationRT, bool isRefresh);
        void SetExpirationDates(DateTime expirationAT, DateTime? expirationRT);
        DateTime? GetRefreshExpiration();
        DateTime? GetAuthentificationDate();
        DateTime? GetAccessExpiration();
        void SetAuthentificationDate(DateTime? authTime);
        string GetAccessToken();
        string GetRefreshToken();
        string Name { get; set; }
        void DeleteTokens();
        event EventHandler TokenChange;
    }
}
