/*
 * Receives an MgmtApplication together with a protection info string, under "application" and
 * "protectionInfo"; either is null when its key is absent.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ProtectApplicationResult
    {
        [JsonPropertyName("application")]
        public MgmtApplication Application { get; set; }

        [JsonPropertyName("protectionInfo")]
        public string ProtectionInfo { get; set; }
    }
}
