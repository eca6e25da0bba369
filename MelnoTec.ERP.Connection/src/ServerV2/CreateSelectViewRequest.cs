/*
 * Maps the JSON keys "refId" and "entityIds" to an integer and an integer array; an absent array
 * deserializes as null.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateSelectViewRequest
    {
        [JsonPropertyName("refId")]
        public int RefId { get; set; }

        [JsonPropertyName("entityIds")]
        public int[] EntityIds { get; set; }
    }
}
