/*
 * Sends a whole MgmtApplication object under "application"; the result type uses the same key and
 * type.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveApplicationRequest
    {
        [JsonPropertyName("application")]
        public MgmtApplication Application { get; set; }
    }
}
