/*
 * Sends a single integer under "parentId"; if it is never set, zero is sent.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetMgmtViewGroupsByParentRequest
    {
        [JsonPropertyName("parentId")]
        public int ParentId { get; set; }
    }
}
