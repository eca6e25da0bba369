using System.Runtime.Serialization;

namespace TorroNix.IPC
{
    /// <summary>
    /// Response of a lookup request.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class PhoneServerLookupResult
    {
        /// <summary>
        /// Gets or sets the connection URI.
        /// </summary>
        /// <value>
        /// The connection URI.
        /// </value>
        [DataMember]
        public string ConnectionUri;

        /// <summary>
        /// Gets or sets an array of results.
        /// </summary>
        /// <value>
        /// The results.
        /// </value>
        [DataMember]
        public PhoneLookupResult[] Results;
    }
}
