/*
 * Sends a batch of table ids as an integer array under "ids".
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetTablesRequest
    {
        [JsonPropertyName("ids")]
        public int[] Ids { get; set; }
    }
}
