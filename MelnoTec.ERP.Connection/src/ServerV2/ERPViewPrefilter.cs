using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of ERPViewPrefilter: a named prefilter with its own view info.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPViewPrefilter
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("viewInfo")]
        public ERPViewInfo ViewInfo { get; set; }
        [JsonPropertyName("config")]
        public Dictionary<string, string> Config { get; set; }
    }
}
