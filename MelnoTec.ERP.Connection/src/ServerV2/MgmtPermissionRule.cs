/*
 * Holds one permission entry (a permission name, a Deny flag and a Condition string) as JSON data
 * only; how several rules combine is decided by whatever consumes them.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtPermissionRule
    {
        [JsonPropertyName("permission")]
        public string Permission { get; set; }
        [JsonPropertyName("deny")]
        public bool Deny { get; set; }
        [JsonPropertyName("condition")]
        public string Condition { get; set; }
    }
}
