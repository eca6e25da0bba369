/*
 * Sends one application id under "applicationId"; if it is never set, it goes out as zero.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetProtectionInfoRequest
    {
        [JsonPropertyName("applicationId")]
        public int ApplicationId { get; set; }
    }
}
