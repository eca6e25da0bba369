/*
 * Request body that changes archive parameters: the archive timespans, the default version
 * increment as a string and how many version fields are displayed.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ModifyDMSParametersRequest
    {
        [JsonPropertyName("timespans")]
        public ArchiveTimespan[] Timespans { get; set; }

        [JsonPropertyName("defaultVersionIncrement")]
        public string DefaultVersionIncrement { get; set; }

        [JsonPropertyName("displayedVersionFields")]
        public int DisplayedVersionFields { get; set; }
    }
}
