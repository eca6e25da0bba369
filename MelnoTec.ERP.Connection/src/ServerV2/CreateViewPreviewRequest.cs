/*
 * Pairs a table id with MgmtViewColumn entries under the JSON keys "tableId" and "columns";
 * renaming the properties leaves those keys unchanged.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateViewPreviewRequest
    {
        [JsonPropertyName("tableId")]
        public int TableId { get; set; }

        [JsonPropertyName("columns")]
        public MgmtViewColumn[] Columns { get; set; }
    }
}
