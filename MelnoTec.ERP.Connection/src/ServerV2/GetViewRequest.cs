/*
 * Sends a single group id under "groupId"; no view id appears in this payload.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetViewRequest
    {
        [JsonPropertyName("groupId")]
        public int GroupId { get; set; }
    }
}
