using System.Runtime.Serialization;
using System.ServiceModel;

namespace TorroNix.IPC
{
    /// <summary>
    /// A single result of a phone lookup.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class PhoneLookupResult
    {
        /// <summary>
        /// Gets or sets the name of the plugin that generated this result.
        /// </summary>
        /// <value>
        /// The name of the plugin.
        /// </value>
        [DataMember]
        public string ResultGroup;

        /// <summary>
        /// Gets or sets the display text.
        /// </summary>
        /// <value>
        /// The display text.
        /// </value>
        [DataMember]
        public string DisplayText;

        /// <summary>
        /// Gets or sets an array of actions.
        /// </summary>
        /// <value>
        /// The actions.
        /// </value>
        [DataMember]
        public PhoneLookupAction[] Actions;
    }
}
