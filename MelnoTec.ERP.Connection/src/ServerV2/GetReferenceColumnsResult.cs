/*
 * Receives MgmtTableColumnWithTable entries under "columns", a different element type from the
 * MgmtViewColumn "columns" found elsewhere.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetReferenceColumnsResult
    {
        [JsonPropertyName("columns")]
        public MgmtTableColumnWithTable[] Columns { get; set; }
    }
}
