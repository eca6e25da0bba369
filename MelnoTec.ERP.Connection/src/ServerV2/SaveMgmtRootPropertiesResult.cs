/*
 * Receives one MgmtRootProperties object under "rootProps"; it is null when the key is absent.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveMgmtRootPropertiesResult
    {
        [JsonPropertyName("rootProps")]
        public MgmtRootProperties RootProps { get; set; }
    }
}
