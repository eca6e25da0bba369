/*
 * Maps a notification as a type, a string-to-string value map and an optional timestamp.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class Notification
    {
        [JsonPropertyName("type")]
        public NotificationType Type { get; set; }

        [JsonPropertyName("values")]
        public Dictionary<string, string> Values { get; set; }

        /// <summary>
        /// Nullable, so a missing or null "timestamp" stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime? Timestamp { get; set; }
    }
}
