/*
 * Receives MgmtApplication entries under "applications"; the array is null when the key is absent.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetMgmtApplicationsResult
    {
        [JsonPropertyName("applications")]
        public MgmtApplication[] Applications { get; set; }
    }
}
