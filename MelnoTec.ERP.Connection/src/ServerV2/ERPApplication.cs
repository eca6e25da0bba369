/*
 * Maps one application record from JSON: an id, a timestamp, two names, a root ERPViewGroup, two
 * configuration strings and an ERPMenu array.
 */
using System;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPApplication
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Not nullable, so a missing "timestamp" key yields DateTime.MinValue rather than null.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        [JsonPropertyName("rootViewGroup")]
        public ERPViewGroup RootViewGroup { get; set; }

        /// <summary>
        /// Both configuration fields are kept as plain strings, with no structure imposed on them
        /// by this class.
        /// </summary>
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }

        [JsonPropertyName("userConfiguration")]
        public string UserConfiguration { get; set; }

        [JsonPropertyName("menu")]
        public ERPMenu[] Menu { get; set; }
    }
}
