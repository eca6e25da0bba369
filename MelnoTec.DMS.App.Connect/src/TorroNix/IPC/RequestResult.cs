using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TorroNix.IPC
{
    /// <summary>
    /// Base type of all request results.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class RequestResult
    {
        /// <summary>
        /// Get or sets the result type.
        /// </summary>
        /// <value>
        /// The type of the result.
        /// </value>
        [DataMember]
        public RequestResultType Type;

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        [DataMember]
        public int Code;

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        [DataMember]
        public string Message;

        /// <summary>
        /// Gets or sets the call identifier.
        /// </summary>
        /// <value>
        /// The call identifier.
        /// </value>
        [DataMember]
        public uint CallId;
    }
}
