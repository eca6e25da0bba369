/*
 * Sends one MgmtTable under "table", mirrored exactly by SaveTableResult.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveTableRequest
    {
        [JsonPropertyName("table")]
        public MgmtTable Table { get; set; }
    }
}
