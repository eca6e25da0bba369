/*
 * Receives MgmtTable entries under "tables"; the array is null when the key is absent.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetTablesResult
    {
        [JsonPropertyName("tables")]
        public MgmtTable[] Tables { get; set; }
    }
}
