/*
 * Sends one application id under "applicationId"; the property name and the JSON key are set
 * separately.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetApplicationInterfacesRequest
    {
        [JsonPropertyName("applicationId")]
        public int ApplicationId { get; set; }
    }
}
