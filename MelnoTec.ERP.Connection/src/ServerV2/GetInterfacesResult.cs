/*
 * Receives MgmtInterface entries under "interfaces"; an absent key leaves the array null rather
 * than empty.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetInterfacesResult
    {
        [JsonPropertyName("interfaces")]
        public MgmtInterface[] Interfaces { get; set; }
    }
}
