/*
 * Sends one table id under "tableId", the same key that CreateViewPreviewRequest and
 * GetTableDialogsRequest use.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetReferenceColumnsRequest
    {
        [JsonPropertyName("tableId")]
        public int TableId { get; set; }
    }
}
