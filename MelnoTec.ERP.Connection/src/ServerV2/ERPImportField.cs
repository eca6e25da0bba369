using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of ERPImportField: one field an import can fill.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPImportField
    {
        [JsonPropertyName("internalName")]
        public string InternalName { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
    }
}
