/*
 * Pairs a MgmtElementTypes value under "requestTypes" with an integer array of application ids
 * under "applicationIds" in one JSON payload.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetMgmtElementsRequest
    {
        [JsonPropertyName("requestTypes")]
        public MgmtElementTypes RequestTypes { get; set; }

        [JsonPropertyName("applicationIds")]
        public int[] ApplicationIds { get; set; }
    }
}
