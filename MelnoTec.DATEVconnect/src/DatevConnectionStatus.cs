/*
 * Snapshot of the stored login state: the constructor copies the refresh expiry and the first
 * authentication date from the token safe, while AuthenticatedAs and IsConnected stay at their
 * defaults until set.
 */
using System;

namespace MelnoTec.DATEVconnect
{
    public class DatevConnectionStatus
    {
        public string AuthenticatedAs { get; set; }
        public DateTime? RefreshTokenExpiration { get; set; }

        public DateTime? FirstConnect { get; set; }

        public bool IsConnected { get; set; }

        public DatevConnectionStatus(ITokenSafe tokenSafe)
        {
            RefreshTokenExpiration = tokenSafe.GetRefreshExpiration();
            FirstConnect = tokenSafe.GetAuthentificationDate();
        }   
    }
}
