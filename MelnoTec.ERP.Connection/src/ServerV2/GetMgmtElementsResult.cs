/*
 * Receives several kinds of element in one response: root properties, applications, counters,
 * tables, interfaces, dialogs, view groups and views, each under its own JSON key.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetMgmtElementsResult
    {
        /// <summary>
        /// RootProps is a single object, not an array, and uses the same "rootProps" key as
        /// GetMgmtRootPropertiesResult.
        /// </summary>
        [JsonPropertyName("rootProps")]
        public MgmtRootProperties RootProps { get; set; }

        /// <summary>
        /// Each array from here on stays null when its key is absent.
        /// </summary>
        [JsonPropertyName("applications")]
        public MgmtApplication[] Applications { get; set; }

        [JsonPropertyName("counter")]
        public MgmtCounter[] Counter { get; set; }

        [JsonPropertyName("tables")]
        public MgmtTable[] Tables { get; set; }

        [JsonPropertyName("interfaces")]
        public MgmtInterface[] Interfaces { get; set; }

        [JsonPropertyName("dialogs")]
        public MgmtDialog[] Dialogs { get; set; }

        [JsonPropertyName("viewGroups")]
        public MgmtViewGroup[] ViewGroups { get; set; }

        [JsonPropertyName("views")]
        public MgmtView[] Views { get; set; }
    }
}
