/*
 * Describes a dialog as received from the server in JSON: scalar settings, several strings kept as
 * text, and the ERPDialogField and ERPDialogAction arrays that make up its content. Nested objects
 * are filled by the same attribute-driven binding, so each ERPDialogField in turn brings its own
 * ERPViewInfo. The class has no behaviour and only holds what the serializer writes into it.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPDialogConfig
    {

        /// <summary>
        /// Id is a non-nullable int, so a missing key gives 0, and a JSON null here makes
        /// System.Text.Json throw instead of deserializing.
        /// </summary>
        [JsonPropertyNameAttribute("id")]
        public int Id { get; set; } = default!;

        [JsonPropertyNameAttribute("title")]
        public string Title { get; set; } = default!;
        
        [JsonPropertyNameAttribute("helpText")]
        public string HelpText { get; set; } = default!;
        
        /// <summary>
        /// LayoutConfig, Script, ExtendedConfiguration and ApplicationConfiguration are kept as raw
        /// strings, and any structure inside them is not parsed by this class.
        /// </summary>
        [JsonPropertyNameAttribute("layoutConfig")]
        public string LayoutConfig { get; set; } = default!;
        
        [JsonPropertyNameAttribute("script")]
        public string Script { get; set; } = default!;
        
        [JsonPropertyNameAttribute("translationContext")]
        public string TranslationContext { get; set; } = default!;
        
        [JsonPropertyNameAttribute("showSystemFields")]
        public bool ShowSystemFields { get; set; } = default!;
        
        [JsonPropertyNameAttribute("iconName")]
        public string IconName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("applicationRootDir")]
        public string ApplicationRootDir { get; set; } = default!;
        
        /// <summary>
        /// Fields and Actions remain null, not empty, when their keys are absent.
        /// </summary>
        [JsonPropertyNameAttribute("fields")]
        public ERPDialogField[] Fields { get; set; } = default!;
        
        [JsonPropertyNameAttribute("actions")]
        public ERPDialogAction[] Actions { get; set; } = default!;
        
        [JsonPropertyNameAttribute("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; } = default!;
        
        [JsonPropertyNameAttribute("applicationConfiguration")]
        public string ApplicationConfiguration { get; set; } = default!;
        
    }
}
