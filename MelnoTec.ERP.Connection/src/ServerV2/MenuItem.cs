/*
 * A menu entry bound from JSON that names an application, a view and an action with its parameter,
 * along with selection and indicator settings and a favourite flag.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MenuItem
    {

        /// <summary>
        /// Id is a string here, unlike the int ids of the view classes, so JSON must supply it as a
        /// string; under default options a bare number fails to bind.
        /// </summary>
        [JsonPropertyNameAttribute("id")]
        public string Id { get; set; } = default!;

        [JsonPropertyNameAttribute("name")]
        public string Name { get; set; } = default!;
        
        [JsonPropertyNameAttribute("icon")]
        public string Icon { get; set; } = default!;
        
        /// <summary>
        /// AppId is nullable, so an entry without an app id keeps null rather than 0.
        /// </summary>
        [JsonPropertyNameAttribute("appId")]
        public int? AppId { get; set; } = default!;
        
        [JsonPropertyNameAttribute("appName")]
        public string AppName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("viewName")]
        public string ViewName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("viewAction")]
        public string ViewAction { get; set; } = default!;
        
        [JsonPropertyNameAttribute("viewActionParameter")]
        public string ViewActionParameter { get; set; } = default!;
        
        /// <summary>
        /// The key "selectEntites" is matched exactly as spelled, so changing the attribute text
        /// would stop this flag binding.
        /// </summary>
        [JsonPropertyNameAttribute("selectEntites")]
        public bool SelectEntites { get; set; } = default!;
        
        [JsonPropertyNameAttribute("selectionFilter")]
        public string SelectionFilter { get; set; } = default!;
        
        /// <summary>
        /// The three indicator strings are held unparsed, and IndicatorFilter, like
        /// SelectionFilter, is stored as text.
        /// </summary>
        [JsonPropertyNameAttribute("indicatorAppName")]
        public string IndicatorAppName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("indicatorViewName")]
        public string IndicatorViewName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("indicatorFilter")]
        public string IndicatorFilter { get; set; } = default!;
        
        [JsonPropertyNameAttribute("isFavourite")]
        public bool IsFavourite { get; set; } = default!;
        
    }
}
