using System;
using System.Text.Json.Serialization;

namespace MelnoTec.DATEVconnect.DatevDataTypes
{
    /// <summary>
    /// One line of the server's processing protocol for a job.
    /// </summary>
    public class DatevProtocolEntry
    {
        [JsonPropertyName("time")]
        public DateTime Time { get; set; }

        /// <summary>
        /// "information", "warning" or "error".
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("text")]
        public string Text { get; set; }

        [JsonPropertyName("context")]
        public string Context { get; set; }

        [JsonPropertyName("file_name")]
        public string FileName { get; set; }
    }
}
