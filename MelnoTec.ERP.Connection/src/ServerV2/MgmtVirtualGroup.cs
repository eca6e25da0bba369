/*
 * Carries one virtual group of an application as exchanged in JSON, with each property bound to
 * its camelCase name.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of MgmtVirtualGroup: a virtual group of the designer.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtVirtualGroup
    {
        /// <summary>
        /// Zero when id is missing from the JSON.
        /// </summary>
        [JsonPropertyName("id")]
        public int Id { get; set; }
        /// <summary>
        /// Not nullable, so a missing timestamp becomes DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        /// <summary>
        /// A plain int, unlike MgmtCounter.ApplicationId, so a missing applicationId reads as 0,
        /// not null.
        /// </summary>
        [JsonPropertyName("applicationId")]
        public int ApplicationId { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        /// <summary>
        /// Kept as a string, not a number like Id.
        /// </summary>
        [JsonPropertyName("entityId")]
        public string EntityId { get; set; }
        /// <summary>
        /// False when setOnImport is absent.
        /// </summary>
        [JsonPropertyName("setOnImport")]
        public bool SetOnImport { get; set; }
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
    }
}
