/*
 * Sends one application id under "applicationId", the same shape as
 * GetApplicationInterfacesRequest.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetApplicationTablesRequest
    {
        [JsonPropertyName("applicationId")]
        public int ApplicationId { get; set; }
    }
}
