/*
 * Describes one script action by name, callback, action type and a parameters string, serialized
 * through System.Text.Json under the keys set in its attributes.
 */
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtScriptAction
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("callback")]
        public string Callback { get; set; }

        [JsonPropertyName("actionType")]
        public MgmtScriptActionType ActionType { get; set; }
        
        [JsonPropertyName("parameters")]
        public string Parameters { get; set; }
    }
}
