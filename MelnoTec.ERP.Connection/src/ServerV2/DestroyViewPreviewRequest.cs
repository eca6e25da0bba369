/*
 * Carries one preview id under "previewId", matching the key that CreateViewPreviewResult returns.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DestroyViewPreviewRequest
    {
        [JsonPropertyName("previewId")]
        public int PreviewId { get; set; }
    }
}
