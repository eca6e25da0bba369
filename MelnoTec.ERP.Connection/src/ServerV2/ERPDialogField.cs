/*
 * One field of a dialog, bound from JSON by the attribute names; instances sit in
 * ERPDialogConfig.Fields.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPDialogField
    {

        [JsonPropertyNameAttribute("fieldName")]
        public string FieldName { get; set; } = default!;

        [JsonPropertyNameAttribute("displayName")]
        public string DisplayName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("dataType")]
        public ERPDataType DataType { get; set; } = default!;
        
        /// <summary>
        /// Config binds only from a JSON object whose values are all strings; under default options
        /// a number or nested object as a value makes deserialization fail.
        /// </summary>
        [JsonPropertyNameAttribute("config")]
        public System.Collections.Generic.Dictionary<string, string> Config { get; set; } = default!;
        
        /// <summary>
        /// ViewInfo reuses the same ERPViewInfo shape that ERPView.Info carries, so a field can
        /// bring its own columns and configuration.
        /// </summary>
        [JsonPropertyNameAttribute("viewInfo")]
        public ERPViewInfo ViewInfo { get; set; } = default!;
        
        [JsonPropertyNameAttribute("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; } = default!;
        
    }
}
