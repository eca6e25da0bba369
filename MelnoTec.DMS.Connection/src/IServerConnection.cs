/*
 * Declares the members a server connection must offer: connection address and reset, session and
 * login state, credentials, language settings, server version and client configuration. It also
 * declares the token-based login calls. No behavior is defined here.
 */
using System.Net.Http;
using MelnoTec.DMS.Connection.Types;
using System.Net;
using MelnoTec.Common;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace MelnoTec.DMS.Connection
{
    internal interface IServerConnection
    {
        void ResetConnection();

        string ClientName { get; set;  }

        string ConnectionUri { get; set; }

        void SetUri(string uri);

        string SessionID { get; }

        bool CanPerformChallengeResponse { get; }

        bool DenyPasswordSave { get; }

        bool LocalLogin { get; set; }

        LanguageSettings LanguageSettings { get; set; }

        bool ConnectionLogin { get; set; }

        NetworkCredential Credentials { get; }

        string ServerVersion { get; }
        string ClientConfiguration { get; }

        /// <summary>
        /// throwEx lets a caller ask for an exception instead of a false result. What each
        /// implementation does with it is up to that implementation.
        /// </summary>
        bool IsAuthenticated(bool throwEx);
        /// <summary>
        /// Both token methods take their HttpClient from the caller and do not own one.
        /// </summary>
        Task TokenLoginAsync(IProgressStatus progress, LoginParameter[] param, HttpClient httpClient, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        Task<string> TokenCreateImpersonalisationTokenAsync(HttpClient httpClient, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }
}
