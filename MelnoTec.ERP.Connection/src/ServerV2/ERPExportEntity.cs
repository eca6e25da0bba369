/*
 * Wraps an array of ERPExportProperty values under the JSON key "properties"; the array is null
 * until set or deserialized.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPExportEntity
    {

        [JsonPropertyNameAttribute("properties")]
        public ERPExportProperty[] Properties { get; set; } = default!;
        
    }
}
