/*
 * Sends only an application id under "applicationId"; unlike the protect request, it sends no
 * protection info string.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class UnprotectApplicationRequest
    {
        [JsonPropertyName("applicationId")]
        public int ApplicationId { get; set; }
    }
}
