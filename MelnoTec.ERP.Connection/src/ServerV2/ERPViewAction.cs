/*
 * Describes one action a view offers: its type, name and parameter, flags for toolbar and
 * context-menu display, optional export and barcode settings, and a dialog reference. Instances
 * arrive in ERPViewActions.ViewActions. Several string members hold configuration or field names
 * that this class stores but never interprets, and value-type members take their defaults when
 * their keys are missing.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPViewAction
    {

        /// <summary>
        /// DialogRef is a non-nullable int, so after deserialization an omitted key and an explicit
        /// 0 cannot be told apart.
        /// </summary>
        [JsonPropertyNameAttribute("dialogRef")]
        public int DialogRef { get; set; } = default!;

        [JsonPropertyNameAttribute("dialogAction")]
        public string DialogAction { get; set; } = default!;
        
        [JsonPropertyNameAttribute("showDialogOnAction")]
        public bool ShowDialogOnAction { get; set; } = default!;
        
        [JsonPropertyNameAttribute("actionType")]
        public ERPActionType ActionType { get; set; } = default!;
        
        [JsonPropertyNameAttribute("actionName")]
        public string ActionName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("actionParameter")]
        public string ActionParameter { get; set; } = default!;
        
        /// <summary>
        /// The wire key "actionCompatiblity" is matched exactly as written, case-sensitively under
        /// default options, so respelling the attribute would stop the value binding; the int?
        /// stays null when absent.
        /// </summary>
        [JsonPropertyNameAttribute("actionCompatiblity")]
        public int? ActionCompatiblity { get; set; } = default!;
        
        [JsonPropertyNameAttribute("sourceId")]
        public int SourceId { get; set; } = default!;
        
        [JsonPropertyNameAttribute("sourceName")]
        public string SourceName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("displayName")]
        public string DisplayName { get; set; } = default!;
        
        /// <summary>
        /// ExportConfig and BarcodeConfig are nested objects that stay null unless the JSON
        /// supplies them.
        /// </summary>
        [JsonPropertyNameAttribute("exportConfig")]
        public ERPExportConfig ExportConfig { get; set; } = default!;
        
        [JsonPropertyNameAttribute("barcodeConfig")]
        public ERPBarcodeConfig BarcodeConfig { get; set; } = default!;
        
        [JsonPropertyNameAttribute("showInToolbar")]
        public bool ShowInToolbar { get; set; } = default!;
        
        [JsonPropertyNameAttribute("showInContextMenu")]
        public bool ShowInContextMenu { get; set; } = default!;
        
        [JsonPropertyNameAttribute("useWholeView")]
        public bool UseWholeView { get; set; } = default!;
        
        [JsonPropertyNameAttribute("contextMenuDisplayName")]
        public string ContextMenuDisplayName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("iconName")]
        public string IconName { get; set; } = default!;
        
        /// <summary>
        /// ConditionField and VisibleField hold names as strings, and nothing here evaluates them.
        /// </summary>
        [JsonPropertyNameAttribute("conditionField")]
        public string ConditionField { get; set; } = default!;
        
        [JsonPropertyNameAttribute("visibleField")]
        public string VisibleField { get; set; } = default!;
        
        /// <summary>
        /// IsDefault and SingleEntityOnly default to false, and nothing in this class stops several
        /// actions in one array from all having IsDefault set.
        /// </summary>
        [JsonPropertyNameAttribute("isDefault")]
        public bool IsDefault { get; set; } = default!;
        
        [JsonPropertyNameAttribute("singleEntityOnly")]
        public bool SingleEntityOnly { get; set; } = default!;
        
        [JsonPropertyNameAttribute("groupName")]
        public string GroupName { get; set; } = default!;
        
        [JsonPropertyNameAttribute("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; } = default!;
        
    }
}
