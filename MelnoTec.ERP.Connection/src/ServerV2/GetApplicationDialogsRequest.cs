/*
 * Sends an application id under the key "appId", not the "applicationId" key used elsewhere.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetApplicationDialogsRequest
    {
        [JsonPropertyName("appId")]
        public int AppId { get; set; }
    }
}
