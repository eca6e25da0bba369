/*
 * A view definition in JSON form: identity and timing, the ERPViewActions bundle, the ERPViewInfo
 * with columns and configuration, and arrays of scan profiles and import settings. The nested
 * objects are the same types used elsewhere in this namespace, so one deserialization fills the
 * whole tree.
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
    internal class ERPView
    {

        [JsonPropertyNameAttribute("id")]
        public int Id { get; set; } = default!;

        /// <summary>
        /// Timestamp is a plain DateTime, so a missing key leaves DateTime.MinValue and a JSON null
        /// fails deserialization, while LastDataChange accepts null.
        /// </summary>
        [JsonPropertyNameAttribute("timestamp")]
        public System.DateTime Timestamp { get; set; } = default!;
        
        /// <summary>
        /// ApplicationId is nullable, so no application (null) stays distinct from id 0.
        /// </summary>
        [JsonPropertyNameAttribute("applicationId")]
        public int? ApplicationId { get; set; } = default!;
        
        [JsonPropertyNameAttribute("name")]
        public string Name { get; set; } = default!;
        
        [JsonPropertyNameAttribute("lastDataChange")]
        public System.DateTime? LastDataChange { get; set; } = default!;
        
        [JsonPropertyNameAttribute("actions")]
        public ERPViewActions Actions { get; set; } = default!;
        
        [JsonPropertyNameAttribute("info")]
        public ERPViewInfo Info { get; set; } = default!;
        
        /// <summary>
        /// ScanProfiles and ImportConfig stay null, not empty, when their keys are missing.
        /// </summary>
        [JsonPropertyNameAttribute("scanProfiles")]
        public ERPActionToScanProfile[] ScanProfiles { get; set; } = default!;
        
        [JsonPropertyNameAttribute("importConfig")]
        public ERPFileImportConfig[] ImportConfig { get; set; } = default!;
        
        [JsonPropertyNameAttribute("applicationConfiguration")]
        public string ApplicationConfiguration { get; set; } = default!;
        
    }
}
