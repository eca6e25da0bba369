using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of FieldImportConfiguration: one mapping row of an import.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class FieldImportConfiguration
    {
        [JsonPropertyName("tableField")]
        public string TableField { get; set; }
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }
        [JsonPropertyName("expression")]
        public string Expression { get; set; }
    }
}
