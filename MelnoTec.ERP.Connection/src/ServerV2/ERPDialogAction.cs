using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of ERPDialogAction: one action of a dialog.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPDialogAction
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("iconName")]
        public string IconName { get; set; }
        /// <summary>
        /// A bool absent from the JSON stays false, so an omitted flag reads as off.
        /// </summary>
        [JsonPropertyName("showInToolbar")]
        public bool ShowInToolbar { get; set; }
        [JsonPropertyName("exportAction")]
        public bool ExportAction { get; set; }
        [JsonPropertyName("closeDialog")]
        public bool CloseDialog { get; set; }
        [JsonPropertyName("function")]
        public string Function { get; set; }
        [JsonPropertyName("singleEntityOnly")]
        public bool SingleEntityOnly { get; set; }
        /// <summary>
        /// Raw text; not parsed by this class.
        /// </summary>
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
    }
}
