/*
 * Receives MgmtTable entries under "tables", the same shape as GetTablesResult.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetApplicationTablesResult
    {
        [JsonPropertyName("tables")]
        public MgmtTable[] Tables { get; set; }
    }
}
