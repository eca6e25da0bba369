/*
 * Holds one named entry as three strings, its name, current value and allowed value, each under
 * its own JSON key; nothing here compares one value with another.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ServerInformationValue
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("currentValue")]
        public string CurrentValue { get; set; }

        [JsonPropertyName("allowedValue")]
        public string AllowedValue { get; set; }
    }
}
