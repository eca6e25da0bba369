/*
 * Sends one view id under "viewId", the same key that CreateSelectViewResult reads.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DestroySelectViewRequest
    {
        [JsonPropertyName("viewId")]
        public int ViewId { get; set; }
    }
}
