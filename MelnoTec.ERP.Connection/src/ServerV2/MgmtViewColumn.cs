/*
 * Describes one column of a view, as an element of MgmtView.Columns, serialized under fixed keys.
 * It names its source through the TableColumnNames array and can also embed a MgmtTableColumn and
 * a MgmtInterfaceField; nothing here checks that these agree.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtViewColumn
    {
        /// <summary>
        /// An array, so one view column can list several table column names; null when the key is
        /// absent.
        /// </summary>
        [JsonPropertyName("tableColumnNames")]
        public string[] TableColumnNames { get; set; }
        [JsonPropertyName("type")]
        public MgmtViewColumnType Type { get; set; }
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        /// <summary>
        /// A double, so fractional widths round-trip unchanged; a missing key reads as 0.
        /// </summary>
        [JsonPropertyName("width")]
        public double Width { get; set; }
        [JsonPropertyName("sortOrder")]
        public SortOrder SortOrder { get; set; }
        [JsonPropertyName("hidden")]
        public bool Hidden { get; set; }
        [JsonPropertyName("availableExpression")]
        public string AvailableExpression { get; set; }
        [JsonPropertyName("showMemo")]
        public bool ShowMemo { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        [JsonPropertyName("tableColumn")]
        public MgmtTableColumn TableColumn { get; set; }
        [JsonPropertyName("interfaceField")]
        public MgmtInterfaceField InterfaceField { get; set; }
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
        [JsonPropertyName("configuration")]
        public MgmtViewColumnConfiguration[] Configuration { get; set; }
    }
}
