/*
 * Sends one table id under "tableId"; if it is never set, it serializes as zero.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetTableDialogsRequest
    {
        [JsonPropertyName("tableId")]
        public int TableId { get; set; }
    }
}
