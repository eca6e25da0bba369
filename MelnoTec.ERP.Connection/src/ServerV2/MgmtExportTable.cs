using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of MgmtExportTable: an export table with its fields.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtExportTable
    {
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("fields")]
        public MgmtExportField[] Fields { get; set; }
    }
}
