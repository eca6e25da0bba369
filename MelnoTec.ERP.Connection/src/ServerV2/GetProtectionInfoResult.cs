/*
 * Receives protection info as a plain string under "protectionInfo", the same key that
 * ProtectApplicationRequest sends.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetProtectionInfoResult
    {
        [JsonPropertyName("protectionInfo")]
        public string ProtectionInfo { get; set; }
    }
}
