/*
 * Sends an integer array of application ids under the key "ids".
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetMgmtApplicationsRequest
    {
        [JsonPropertyName("ids")]
        public int[] Ids { get; set; }
    }
}
