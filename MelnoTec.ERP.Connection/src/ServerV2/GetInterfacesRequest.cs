/*
 * Sends an integer id array under "ids", the same shape as GetTablesRequest and GetDialogsRequest.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetInterfacesRequest
    {
        [JsonPropertyName("ids")]
        public int[] Ids { get; set; }
    }
}
