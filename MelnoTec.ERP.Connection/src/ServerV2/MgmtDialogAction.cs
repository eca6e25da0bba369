/*
 * Describes one action attached to a dialog, as an element of MgmtDialog.Actions, serialized by
 * System.Text.Json under fixed camel-case keys. It is data only: Function, AvailableExpression and
 * ExtendedConfiguration are kept as raw strings, and nothing here parses or evaluates them.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtDialogAction
    {
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("iconName")]
        public string IconName { get; set; }
        [JsonPropertyName("showInToolbar")]
        public bool ShowInToolbar { get; set; }
        [JsonPropertyName("exportAction")]
        public bool ExportAction { get; set; }
        [JsonPropertyName("exportShowDialog")]
        public bool ExportShowDialog { get; set; }
        [JsonPropertyName("closeDialog")]
        public bool CloseDialog { get; set; }
        [JsonPropertyName("function")]
        public string Function { get; set; }
        /// <summary>
        /// Reads as false when the key is absent, since a missing key leaves the bool at its
        /// default.
        /// </summary>
        [JsonPropertyName("singleEntityOnly")]
        public bool SingleEntityOnly { get; set; }
        [JsonPropertyName("availableExpression")]
        public string AvailableExpression { get; set; }
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
    }
}
