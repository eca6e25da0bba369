/*
 * Receives one MgmtRootProperties object under "rootProps", the same key that the save request and
 * save result use.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetMgmtRootPropertiesResult
    {
        [JsonPropertyName("rootProps")]
        public MgmtRootProperties RootProps { get; set; }
    }
}
