/*
 * Sends an application id with a protection info string, using the same "protectionInfo" key that
 * GetProtectionInfoResult reads.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ProtectApplicationRequest
    {
        [JsonPropertyName("applicationId")]
        public int ApplicationId { get; set; }

        [JsonPropertyName("protectionInfo")]
        public string ProtectionInfo { get; set; }
    }
}
