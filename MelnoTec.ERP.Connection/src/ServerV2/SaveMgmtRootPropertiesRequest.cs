/*
 * Sends one MgmtRootProperties object under "rootProps", the key it shares with both
 * root-properties results.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveMgmtRootPropertiesRequest
    {
        [JsonPropertyName("rootProps")]
        public MgmtRootProperties RootProps { get; set; }
    }
}
