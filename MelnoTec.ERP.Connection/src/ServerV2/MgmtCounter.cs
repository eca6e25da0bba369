/*
 * Holds one counter as exchanged in JSON, with each property bound to the camelCase name in its
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of MgmtCounter: a number sequence of an application.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtCounter
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("mask")]
        public string Mask { get; set; }
        [JsonPropertyName("startValue")]
        public long StartValue { get; set; }
        /// <summary>
        /// Nullable, so a reply without nextValue stays null instead of 0, unlike StartValue.
        /// </summary>
        [JsonPropertyName("nextValue")]
        public long? NextValue { get; set; }
        /// <summary>
        /// Not nullable, so a missing timestamp becomes DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Nullable, so a counter sent without applicationId keeps null rather than 0.
        /// </summary>
        [JsonPropertyName("applicationId")]
        public int? ApplicationId { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }
    }
}
