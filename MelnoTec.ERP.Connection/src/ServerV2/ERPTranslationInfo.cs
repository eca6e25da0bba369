/*
 * Three string values bound from JSON and referenced by ERPViewInfo.TranslationInfo; each stays
 * null when its key is missing.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPTranslationInfo
    {

        [JsonPropertyNameAttribute("cultureCode")]
        public string CultureCode { get; set; } = default!;

        [JsonPropertyNameAttribute("translationId")]
        public string TranslationId { get; set; } = default!;
        
        /// <summary>
        /// Hash is carried as a plain string, and this class neither computes nor checks it.
        /// </summary>
        [JsonPropertyNameAttribute("hash")]
        public string Hash { get; set; } = default!;
        
    }
}
