/*
 * A named group record with optional parent, application and view ids, an icon name, an extended
 * configuration string and flags, bound from JSON.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPViewGroup
    {

        [JsonPropertyNameAttribute("id")]
        public int Id { get; set; } = default!;

        /// <summary>
        /// Timestamp is non-nullable, so a JSON null fails deserialization and a missing key leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonPropertyNameAttribute("timestamp")]
        public System.DateTime Timestamp { get; set; } = default!;
        
        [JsonPropertyNameAttribute("applicationId")]
        public int? ApplicationId { get; set; } = default!;
        
        /// <summary>
        /// ParentId, ViewId and ApplicationId are nullable ints, so null and 0 stay distinct.
        /// </summary>
        [JsonPropertyNameAttribute("parentId")]
        public int? ParentId { get; set; } = default!;
        
        [JsonPropertyNameAttribute("displayName")]
        public string DisplayName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("viewId")]
        public int? ViewId { get; set; } = default!;
        
        [JsonPropertyNameAttribute("iconName")]
        public string IconName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; } = default!;
        
        /// <summary>
        /// HasChildViewGroups is a bool? with three states: true, false, or null when the key is
        /// absent or null.
        /// </summary>
        [JsonPropertyNameAttribute("hasChildViewGroups")]
        public bool? HasChildViewGroups { get; set; } = default!;
        
        /// <summary>
        /// Flags has type ViewFlags, and no converter attribute is set here.
        /// </summary>
        [JsonPropertyNameAttribute("flags")]
        public ViewFlags Flags { get; set; } = default!;
        
    }
}
