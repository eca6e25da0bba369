/*
 * Returns a preview id with its MgmtViewColumn list under "previewId" and "columns", the same
 * column type that CreateViewPreviewRequest sends.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateViewPreviewResult
    {
        [JsonPropertyName("previewId")]
        public int PreviewId { get; set; }

        [JsonPropertyName("columns")]
        public MgmtViewColumn[] Columns { get; set; }
    }
}
