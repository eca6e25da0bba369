/*
 * Receives one MgmtTable under "table"; it is null when the key is absent.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveTableResult
    {
        [JsonPropertyName("table")]
        public MgmtTable Table { get; set; }
    }
}
