/*
 * Describes a scan profile that is bound to a table by a required TableId and owns its
 * MgmtScanConfig entries and field assignments. System.Text.Json fills it under fixed keys. The
 * boolean switches are independent properties, and nothing here stops several of them from being
 * true together.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtScanProfile
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }
        /// <summary>
        /// Non-nullable, so a missing key reads as 0 and a JSON null fails to deserialize, unlike
        /// the nullable TableId of MgmtDialog and MgmtView.
        /// </summary>
        [JsonPropertyName("tableId")]
        public int TableId { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("addToExistingEntry")]
        public bool AddToExistingEntry { get; set; }
        [JsonPropertyName("doOCR")]
        public bool DoOCR { get; set; }
        [JsonPropertyName("isBarcodeProfile")]
        public bool IsBarcodeProfile { get; set; }
        [JsonPropertyName("isDirectProfile")]
        public bool IsDirectProfile { get; set; }
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }
        [JsonPropertyName("configs")]
        public MgmtScanConfig[] Configs { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
        [JsonPropertyName("fieldAssignment")]
        public MgmtScanProfileFieldAssignment[] FieldAssignment { get; set; }
    }
}
