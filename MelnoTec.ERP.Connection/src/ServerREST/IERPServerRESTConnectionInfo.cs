using System;
using System.Text.Json.Serialization;
using MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.ServerREST
{
    /// <summary>
    /// Provides info about credentials for server connection.
    /// Needs to be fullfilled before any server communication
    /// can be started.
    /// </summary>
    public interface IERPServerRESTConnectionInfo
    {
        /// <summary>
        /// The connection URI string
        /// </summary>
        String ConnectionUri { get; }
        /// <summary>
        /// The session ID that will be sent on each request
        /// </summary>
        String SessionID { get; }
        /// <summary>
        /// The auth token for authentication with any request
        /// </summary>
        String Token { get; }
        /// <summary>
        /// Add user credentials with any data request
        /// </summary>
        Boolean AddCredentials { get; }
        /// <summary>
        /// The user name for authentication with any request
        /// </summary>
        String UserName { get; }
        /// <summary>
        /// The password for authentication with any request
        /// </summary>
        String Password { get; }
    }
}
