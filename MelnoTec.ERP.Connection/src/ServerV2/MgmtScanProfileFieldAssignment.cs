using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of MgmtScanProfileFieldAssignment: a field value set by a scan profile.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtScanProfileFieldAssignment
    {
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }
        [JsonPropertyName("value")]
        public string Value { get; set; }
        [JsonPropertyName("expression")]
        public string Expression { get; set; }
    }
}
