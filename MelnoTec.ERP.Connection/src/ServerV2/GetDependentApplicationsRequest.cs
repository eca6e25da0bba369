/*
 * Sends a single id under the generic key "id" rather than "applicationId".
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetDependentApplicationsRequest
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }
    }
}
