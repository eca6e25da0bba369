/*
 * Boolean switches, a group count, group names, summary entries and filter strings for a view,
 * bound from JSON and reached through ERPViewInfo.Configuration.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPViewConfiguration
    {

        [JsonPropertyNameAttribute("showSummary")]
        public bool ShowSummary { get; set; } = default!;

        [JsonPropertyNameAttribute("showGroupBox")]
        public bool ShowGroupBox { get; set; } = default!;
        
        [JsonPropertyNameAttribute("allowSearch")]
        public bool AllowSearch { get; set; } = default!;
        
        [JsonPropertyNameAttribute("allowFilter")]
        public bool AllowFilter { get; set; } = default!;
        
        [JsonPropertyNameAttribute("showPreview")]
        public bool ShowPreview { get; set; } = default!;
        
        /// <summary>
        /// GroupCount is an independent int, and nothing in the class ties it to the length of
        /// Groups, so the two can disagree.
        /// </summary>
        [JsonPropertyNameAttribute("groupCount")]
        public int GroupCount { get; set; } = default!;
        
        /// <summary>
        /// SummaryConfiguration is an array of ERPViewSummaryConfiguration entries and is null when
        /// its key is absent.
        /// </summary>
        [JsonPropertyNameAttribute("summaryConfiguration")]
        public ERPViewSummaryConfiguration[] SummaryConfiguration { get; set; } = default!;
        
        [JsonPropertyNameAttribute("groups")]
        public string[] Groups { get; set; } = default!;
        
        /// <summary>
        /// Filter, DatabaseFilter and FormatConditions are carried as strings and are not parsed
        /// here.
        /// </summary>
        [JsonPropertyNameAttribute("filter")]
        public string Filter { get; set; } = default!;
        
        [JsonPropertyNameAttribute("databaseFilter")]
        public string DatabaseFilter { get; set; } = default!;
        
        [JsonPropertyNameAttribute("formatConditions")]
        public string FormatConditions { get; set; } = default!;
        
        [JsonPropertyNameAttribute("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; } = default!;
        
    }
}
