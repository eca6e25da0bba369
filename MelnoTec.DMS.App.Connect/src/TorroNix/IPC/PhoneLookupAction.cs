using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace TorroNix.IPC
{
    /// <summary>
    /// Single action that can be performed after a successful lookup of a phone number.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class PhoneLookupAction
    {
        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        [DataMember]
        public string DisplayName;

        /// <summary>
        /// Gets or sets the action link.
        /// </summary>
        /// <value>
        /// The action link.
        /// </value>
        [DataMember]
        public string ActionLink;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is default; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsDefault;
    }
}
