/*
 * Describes one node of a view-group tree as JSON data under fixed keys. Parent holds the id of
 * another group, so the tree is built by looking up ids rather than by nesting objects. CredRules
 * carries the group's ERPCredRule entries, next to the StopInheritance flag.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtViewGroup
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }
        [JsonPropertyName("applicationId")]
        public int? ApplicationId { get; set; }
        /// <summary>
        /// Null when the key is absent or null, which is the only way this type marks a group
        /// without a parent id.
        /// </summary>
        [JsonPropertyName("parent")]
        public int? Parent { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("tableName")]
        public string TableName { get; set; }
        [JsonPropertyName("isHidden")]
        public bool IsHidden { get; set; }
        [JsonPropertyName("hasView")]
        public bool HasView { get; set; }
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        [JsonPropertyName("credRules")]
        public ERPCredRule[] CredRules { get; set; }
        [JsonPropertyName("stopInheritance")]
        public bool StopInheritance { get; set; }
        [JsonPropertyName("iconName")]
        public string IconName { get; set; }
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
        [JsonPropertyName("availableExpression")]
        public string AvailableExpression { get; set; }
        /// <summary>
        /// Unlike HasView, this is a bool?, so an absent or null key stays null instead of reading
        /// as false.
        /// </summary>
        [JsonPropertyName("hasChildViewGroups")]
        public bool? HasChildViewGroups { get; set; }
        [JsonPropertyName("hasError")]
        public bool HasError { get; set; }
        [JsonPropertyName("timestamp")]
        public DateTime? Timestamp { get; set; }
    }
}
