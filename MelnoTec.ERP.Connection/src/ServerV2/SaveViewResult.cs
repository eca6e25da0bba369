/*
 * Receives one MgmtView under "view"; it is null when the key is absent.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveViewResult
    {
        [JsonPropertyName("view")]
        public MgmtView View { get; set; }
    }
}
