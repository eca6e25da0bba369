/*
 * Groups the actions of one view: a view reference, source identity, cache info, scan profiles,
 * view actions and prefilter actions, all bound from JSON. Both ERPView.Actions and
 * ERPEntityProperty.ViewActions hold this type.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPViewActions
    {

        [JsonPropertyNameAttribute("viewRef")]
        public int ViewRef { get; set; } = default!;

        [JsonPropertyNameAttribute("sourceId")]
        public int SourceId { get; set; } = default!;
        
        [JsonPropertyNameAttribute("sourceName")]
        public string SourceName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("cacheInfo")]
        public ERPDataCacheInfo CacheInfo { get; set; } = default!;
        
        [JsonPropertyNameAttribute("scanProfiles")]
        public ERPScanProfile[] ScanProfiles { get; set; } = default!;
        
        /// <summary>
        /// ViewActions is the array of ERPViewAction entries; like the other arrays here, it stays
        /// null when its key is absent.
        /// </summary>
        [JsonPropertyNameAttribute("viewActions")]
        public ERPViewAction[] ViewActions { get; set; } = default!;
        
        [JsonPropertyNameAttribute("prefilterActions")]
        public ERPViewPrefilterAction[] PrefilterActions { get; set; } = default!;
        
    }
}
