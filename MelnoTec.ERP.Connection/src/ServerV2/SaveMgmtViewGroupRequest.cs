/*
 * Sends one MgmtViewGroup under the singular key "group", while the get results use "groups".
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveMgmtViewGroupRequest
    {
        [JsonPropertyName("group")]
        public MgmtViewGroup Group { get; set; }
    }
}
