/*
 * Sends one integer under the generic key "id", not "applicationId".
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ResetImportInformationRequest
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }
    }
}
