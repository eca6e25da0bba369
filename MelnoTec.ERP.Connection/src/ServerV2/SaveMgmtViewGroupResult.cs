/*
 * Receives one MgmtViewGroup under "group"; it is null when the key is absent.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveMgmtViewGroupResult
    {
        [JsonPropertyName("group")]
        public MgmtViewGroup Group { get; set; }
    }
}
