using System;
using System.Linq;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents the current server informations
    /// </summary>
    public class ServerInformations
    {
        /// <summary>
        /// Connected servers and there infovalues
        /// </summary>
        public ServerInformationValue[] InformationValues { get; set; }
        /// <summary>
        /// Only available, if the server has authenticated with accountless mode
        /// </summary>
        public ImpersonalisationToken[] ImpersonalisationTokens { get; set; }
        /// <summary>
        /// Connection Configuration
        /// </summary>
        public ConnectionConfiguration Configuration { get; set; }
    }

    /// <summary>
    /// Represents the informations about a server
    /// </summary>
    public class ServerInformationValue
    {
        /// <summary>
        /// The name of the server
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The current value (if any)
        /// </summary>
        public string CurrentValue { get; set; }
        /// <summary>
        /// The related allowed value(s)
        /// </summary>
        public string AllowedValue { get; set; }
    }

    /// <summary>
    /// Represents a impersonalisationtoken given from a dms connector
    /// </summary>
    public class ImpersonalisationToken
    {
        /// <summary>
        /// The guid of the impersonalisationtoken
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// The windows name of the requesting user (UPN)
        /// </summary>
        public string RequesterName { get; set; }
        /// <summary>
        /// The DisplayName of the impersonalisationtoken holder
        /// </summary>
        public string RequesterDisplayName { get; set; }
        /// <summary>
        /// The applicationname, which requested to search in mail accounts
        /// </summary>
        public string ApplicationName { get; set; }
        /// <summary>
        /// Date of expiring
        /// </summary>
        public DateTime Expires { get; set; }
    }
}
