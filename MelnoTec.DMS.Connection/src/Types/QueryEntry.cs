using System;
using System.Collections.Generic;
using System.Reflection;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Defines a saved query
    /// </summary>
    public class QueryEntry
    {
        /// <summary>
        /// The id of the query
        /// </summary>
        public string QueryID { get; set; }

        /// <summary>
        /// The name of the query
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The description of the query
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The id of the user owning the query
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// The query expression
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Additional query parameters
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; }
    }
}

namespace MelnoTec.DMS.Connection.ServerV2 {
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Wire form of a saved query.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class QueryEntry
    {
        [JsonPropertyName("queryId")]
        public string QueryID { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("userId")]
        public string UserId { get; set; }

        [JsonPropertyName("query")]
        public string Query { get; set; }

        [JsonPropertyName("parameters")]
        public Dictionary<string, string> Parameters { get; set; }
    }
}
