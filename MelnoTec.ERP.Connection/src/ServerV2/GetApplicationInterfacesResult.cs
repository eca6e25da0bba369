/*
 * Receives MgmtInterface entries under "interfaces", the same key and type that
 * GetInterfacesResult and SaveInterfacesResult use.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetApplicationInterfacesResult
    {
        [JsonPropertyName("interfaces")]
        public MgmtInterface[] Interfaces { get; set; }
    }
}
