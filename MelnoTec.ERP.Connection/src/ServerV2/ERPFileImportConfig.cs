using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of ERPFileImportConfig: how files of one type are imported into a view.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPFileImportConfig
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("filenameRegex")]
        public string FilenameRegex { get; set; }
        [JsonPropertyName("config")]
        public string Config { get; set; }
        /// <summary>
        /// Plain field names, read when no ImportFields are sent.
        /// </summary>
        [JsonPropertyName("fieldList")]
        public string[] FieldList { get; set; }
        [JsonPropertyName("importFields")]
        public ERPImportField[] ImportFields { get; set; }
    }
}
