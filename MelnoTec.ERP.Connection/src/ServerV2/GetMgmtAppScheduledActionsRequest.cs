/*
 * Sends an integer array of application ids under "applicationIds", so one call can name several
 * applications.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetMgmtAppScheduledActionsRequest
    {
        [JsonPropertyName("applicationIds")]
        public int[] ApplicationIds { get; set; }
    }
}
