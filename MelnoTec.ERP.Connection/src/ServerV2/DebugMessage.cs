using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of a script debug message; the client hands it on as DebugMessageEventArgs.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DebugMessage
    {
        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }
        [JsonPropertyName("level")]
        public DebugMessageLevel Level { get; set; }
        [JsonPropertyName("source")]
        public string Source { get; set; }
        [JsonPropertyName("ident")]
        public string Ident { get; set; }
        [JsonPropertyName("message")]
        public string Message { get; set; }
    }
}
