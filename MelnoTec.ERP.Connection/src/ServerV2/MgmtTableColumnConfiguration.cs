/*
 * Binds each setting property to its camelCase JSON name; Value stays a string whatever ConfigType
 * says.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of MgmtTableColumnConfiguration: one key/value setting of a table column.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtTableColumnConfiguration
    {
        [JsonPropertyName("key")]
        public string Key { get; set; }
        [JsonPropertyName("value")]
        public string Value { get; set; }
        /// <summary>
        /// Named configType on the wire, while MgmtDialogFieldConfig uses type for the same enum.
        /// </summary>
        [JsonPropertyName("configType")]
        public ERPConfigType ConfigType { get; set; }
        /// <summary>
        /// False when absent.
        /// </summary>
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }
    }
}
