using System;
using System.Reflection;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Defines a user, group or other principal that access rules refer to
    /// </summary>
    public class CredObject
    {
        /// <summary>
        /// The id of the object
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The kind of the object
        /// </summary>
        public CredObjectType Type { get; set; }

        /// <summary>
        /// The name of the object
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The description of the object
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The login name (users only)
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Indicates whether the object can not be changed
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// The Source Name of the object
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// The Source DisplayName of the object
        /// </summary>
        public string SourceDisplayName { get; set; }
    }
}

namespace MelnoTec.DMS.Connection.ServerV2 {
    using System.Text.Json.Serialization;

    /// <summary>
    /// Wire form of the credential object, read and written by System.Text.Json with the server's
    /// camel-case keys.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class CredObject
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("type")]
        public CredObjectType Type { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("login")]
        public string Login { get; set; }

        [JsonPropertyName("readOnly")]
        public bool ReadOnly { get; set; }

        [JsonPropertyName("sourceName")]
        public string SourceName { get; set; }

        [JsonPropertyName("sourceDisplayName")]
        public string SourceDisplayName { get; set; }
    }
}
