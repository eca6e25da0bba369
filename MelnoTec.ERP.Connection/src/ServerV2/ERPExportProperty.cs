using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of ERPExportProperty: one exported value or list of sub entities.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPExportProperty
    {
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }
        [JsonPropertyName("value")]
        public string Value { get; set; }
        [JsonPropertyName("entities")]
        public ERPExportEntity[] Entities { get; set; }
    }
}
