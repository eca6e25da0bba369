/*
 * Adapts the DMS connection's settings to the REST connection interface. The session ID, the token
 * and a normalized connection URI are fixed at construction. The credential flag, user name and
 * password are read from the stored connection info on each access.
 */
using System;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection.ServerREST;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// ERP REST connection info.
    /// </summary>
    internal class ERPRESTConnectionInfo : IERPServerRESTConnectionInfo
    {
        /// <summary>
        /// Held so the credential properties below reflect the connection info's current values.
        /// </summary>
        private ConnectionInfo m_connInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dmsConn">DMS Connection.</param>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="token">Token.</param>
        public ERPRESTConnectionInfo(MelveVoConnection dmsConn, string sessionID, string token)
        {
            m_connInfo = dmsConn.ConnectionInfo;
            SessionID = sessionID;
            Token = token;

            string connUri = m_connInfo.ConnectionUri;

            // TrimEnd strips every trailing slash, not just one, so a value ending in "api//" is
            // stored ending in "api".
            if (connUri.EndsWith("/") == true)
            {
                connUri = connUri.TrimEnd(new[] { '/' });
            }

            ConnectionUri = connUri;
        }

        /// <inheritdoc/>
        public bool AddCredentials => m_connInfo.AddCredentials;

        /// <inheritdoc/>
        public string ConnectionUri { get; private set; }

        /// <inheritdoc/>
        public string Password => m_connInfo.Password;

        /// <inheritdoc/>
        public string SessionID { get; private set; }

        /// <inheritdoc/>
        public string Token { get; private set; }

        /// <inheritdoc/>
        public string UserName => m_connInfo.UserName;
    }
}
