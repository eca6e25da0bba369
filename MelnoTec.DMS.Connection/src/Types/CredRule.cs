using System;
using System.ComponentModel;
using System.Reflection;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Defines an access information
    /// </summary>
    public class CredRule
    {
        /// <summary>
        /// The related file system entry
        /// </summary>
        public string ResourceId { get; set; }

        /// <summary>
        /// The related credentialobject infos
        /// </summary>
        public CredObject Object { get; set; }

        /// <summary>
        /// Permissions granted for the <see cref="ResourceId"/>
        /// </summary>
        public Credential[] Allowed { get; set; }

        /// <summary>
        /// Permissions restricted for the <see cref="ResourceId"/>
        /// </summary>
        public Credential[] Denied { get; set; }

        /// <summary>
        /// Indicates whether this rule is overtaken from the parent containers
        /// </summary>
        public bool Inherited { get; set; }

        /// <summary>
        /// Indicates whether this rule would be  overtaken from the parent containers
        /// <para>value is false, if the rule is defined on this container</para>
        /// </summary>
        public bool Inheritable { get; set; }

        /// <summary>
        /// The Source Name of the Rule
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// The Source DisplayName of the Rule
        /// </summary>
        public string SourceDisplayName { get; set; }
    }
}

namespace MelnoTec.DMS.Connection.ServerV2 {
    using System.Text.Json.Serialization;

    /// <summary>
    /// Wire form of the rule, read and written by System.Text.Json; the JsonPropertyName values
    /// must match the server's camel-case keys and must keep their spelling even if the members are
    /// renamed.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class CredRule
    {
        [JsonPropertyName("resourceId")]
        public string ResourceId { get; set; }

        [JsonPropertyName("object")]
        public CredObject Object { get; set; }

        [JsonPropertyName("allowed")]
        public Credential[] Allowed { get; set; }

        [JsonPropertyName("denied")]
        public Credential[] Denied { get; set; }

        [JsonPropertyName("inherited")]
        public bool Inherited { get; set; }

        [JsonPropertyName("inheritable")]
        public bool Inheritable { get; set; }

        [JsonPropertyName("sourceName")]
        public string SourceName { get; set; }

        [JsonPropertyName("sourceDisplayName")]
        public string SourceDisplayName { get; set; }
    }
}
