/*
 * One summary entry with a type, field name, display format and column name, held in
 * ERPViewConfiguration.SummaryConfiguration.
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
    internal class ERPViewSummaryConfiguration
    {

        [JsonPropertyNameAttribute("type")]
        public ERPViewSummaryType Type { get; set; } = default!;

        [JsonPropertyNameAttribute("fieldName")]
        public string FieldName { get; set; } = default!;
        
        /// <summary>
        /// DisplayFormat and Column are plain strings; the class neither validates the format nor
        /// checks that the column exists.
        /// </summary>
        [JsonPropertyNameAttribute("displayFormat")]
        public string DisplayFormat { get; set; } = default!;
        
        [JsonPropertyNameAttribute("column")]
        public string Column { get; set; } = default!;
        
    }
}
