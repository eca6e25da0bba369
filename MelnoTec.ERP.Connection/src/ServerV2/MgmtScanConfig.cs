/*
 * Describes one configuration entry of a scan profile, as an element of MgmtScanProfile.Configs,
 * serialized under fixed camel-case keys. It contains no logic: BarcodeRegex and Barcode are
 * stored as plain strings, and nothing here compiles or matches the pattern.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtScanConfig
    {
        [JsonPropertyName("templateFile")]
        public string TemplateFile { get; set; }
        [JsonPropertyName("isActive")]
        public bool IsActive { get; set; }
        [JsonPropertyName("skipPage")]
        public bool SkipPage { get; set; }
        [JsonPropertyName("createEntry")]
        public bool CreateEntry { get; set; }
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
        [JsonPropertyName("serverTemplate")]
        public string ServerTemplate { get; set; }
        /// <summary>
        /// An empty or malformed pattern is not rejected during deserialization; any error appears
        /// only if a consumer later builds a Regex from it.
        /// </summary>
        [JsonPropertyName("barcodeRegex")]
        public string BarcodeRegex { get; set; }
        [JsonPropertyName("barcode")]
        public string Barcode { get; set; }
    }
}
