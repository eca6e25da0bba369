/*
 * Receives MgmtViewGroup entries under "groups", the same shape as GetMgmtViewGroupsResult; the
 * array is null when the key is absent.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetMgmtViewGroupsByParentResult
    {
        [JsonPropertyName("groups")]
        public MgmtViewGroup[] Groups { get; set; }
    }
}
