/*
 * Sends one MgmtView under "view", the same key and type that GetViewResult reads.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveViewRequest
    {
        [JsonPropertyName("view")]
        public MgmtView View { get; set; }
    }
}
