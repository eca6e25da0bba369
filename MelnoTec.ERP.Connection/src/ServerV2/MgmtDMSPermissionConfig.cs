/*
 * Maps one permission entry: an id, an entity type with its entity string, three DMSCredential
 * arrays for allow, deny and inheritable, a configuration string and a change state.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtDMSPermissionConfig
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonPropertyName("entityType")]
        public MgmtDMSConfigEntityType EntityType { get; set; }

        [JsonPropertyName("entity")]
        public string Entity { get; set; }

        [JsonPropertyName("allow")]
        public DMSCredential[] Allow { get; set; }

        [JsonPropertyName("deny")]
        public DMSCredential[] Deny { get; set; }

        [JsonPropertyName("inheritable")]
        public DMSCredential[] Inheritable { get; set; }

        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }

        /// <summary>
        /// The state travels with the entry itself, so each configuration carries its own
        /// MgmtChangeState in the JSON.
        /// </summary>
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
    }
}
