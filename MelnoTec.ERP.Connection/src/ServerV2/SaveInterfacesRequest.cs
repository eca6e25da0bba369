/*
 * Sends several MgmtInterface entries at once under "interfaces", unlike the save requests that
 * send a single object.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveInterfacesRequest
    {
        [JsonPropertyName("interfaces")]
        public MgmtInterface[] Interfaces { get; set; }
    }
}
