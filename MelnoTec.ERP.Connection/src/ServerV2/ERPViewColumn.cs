/*
 * One column of a view, with field and display names, storage and data type, width, sort order,
 * visibility, state and configuration, bound from JSON; ERPViewInfo.ViewColumns holds an array of
 * them.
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
    internal class ERPViewColumn
    {

        [JsonPropertyNameAttribute("fieldName")]
        public string FieldName { get; set; } = default!;

        [JsonPropertyNameAttribute("displayName")]
        public string DisplayName { get; set; } = default!;
        
        /// <summary>
        /// StorageType and DataType are separate members of types ERPStorageType and ERPDataType,
        /// the same types that appear on ERPEntityProperty.Type and ERPDialogField.DataType.
        /// </summary>
        [JsonPropertyNameAttribute("storageType")]
        public ERPStorageType StorageType { get; set; } = default!;
        
        [JsonPropertyNameAttribute("dataType")]
        public ERPDataType DataType { get; set; } = default!;
        
        [JsonPropertyNameAttribute("description")]
        public string Description { get; set; } = default!;
        
        /// <summary>
        /// Width is a double that defaults to 0 when the key is missing, and the class applies no
        /// minimum.
        /// </summary>
        [JsonPropertyNameAttribute("width")]
        public double Width { get; set; } = default!;
        
        /// <summary>
        /// SortOrder and State are enums with no converter attribute here, so their wire form
        /// follows the serializer options in use.
        /// </summary>
        [JsonPropertyNameAttribute("sortOrder")]
        public SortOrder SortOrder { get; set; } = default!;
        
        [JsonPropertyNameAttribute("hidden")]
        public bool Hidden { get; set; } = default!;
        
        [JsonPropertyNameAttribute("state")]
        public ColumnState State { get; set; } = default!;
        
        [JsonPropertyNameAttribute("showMemo")]
        public bool ShowMemo { get; set; } = default!;
        
        /// <summary>
        /// Configuration needs every value in the JSON object to be a string, while
        /// ExtendedConfiguration is one unparsed string.
        /// </summary>
        [JsonPropertyNameAttribute("configuration")]
        public System.Collections.Generic.Dictionary<string, string> Configuration { get; set; } = default!;
        
        [JsonPropertyNameAttribute("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; } = default!;
        
    }
}
