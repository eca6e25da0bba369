/*
 * Reads a single integer from the JSON key "viewId"; an absent key leaves it at zero.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateSelectViewResult
    {
        [JsonPropertyName("viewId")]
        public int ViewId { get; set; }
    }
}
