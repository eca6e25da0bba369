/*
 * Bundles a view's ERPViewConfiguration, its ERPViewColumn array, a direct-edit flag, translation
 * info, prefilters and a user configuration string. It is shared by ERPView.Info and
 * ERPDialogField.ViewInfo, so changing it alters both JSON shapes.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPViewInfo
    {

        [JsonPropertyNameAttribute("configuration")]
        public ERPViewConfiguration Configuration { get; set; } = default!;

        /// <summary>
        /// ViewColumns and Prefilters stay null rather than empty when their keys are missing.
        /// </summary>
        [JsonPropertyNameAttribute("viewColumns")]
        public ERPViewColumn[] ViewColumns { get; set; } = default!;
        
        [JsonPropertyNameAttribute("directEdit")]
        public bool DirectEdit { get; set; } = default!;
        
        [JsonPropertyNameAttribute("translationInfo")]
        public ERPTranslationInfo TranslationInfo { get; set; } = default!;
        
        [JsonPropertyNameAttribute("userConfiguration")]
        public string UserConfiguration { get; set; } = default!;
        
        [JsonPropertyNameAttribute("prefilters")]
        public ERPViewPrefilter[] Prefilters { get; set; } = default!;
        
    }
}
