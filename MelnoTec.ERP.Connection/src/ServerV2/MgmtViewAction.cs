/*
 * Describes one action offered by a view, as an element of MgmtView.Actions, serialized under
 * fixed keys. ActionType holds an ERPActionType value. ActionName, ActionParameter, DialogId with
 * DialogAction, and ExportType sit beside it as separate properties, and nothing here checks which
 * of them are filled for a given type. ShowInToolbar and ShowInContextMenu are independent flags,
 * so an action can appear in both places or in neither.
 */
using MelnoTec.SME.SharedTypes;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtViewAction
    {
        [JsonPropertyName("actionType")]
        public ERPActionType ActionType { get; set; }
        [JsonPropertyName("actionName")]
        public string ActionName { get; set; }
        [JsonPropertyName("actionParameter")]
        public string ActionParameter { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("permissionName")]
        public string PermissionName { get; set; }
        /// <summary>
        /// Refers to a dialog by id only, not by an embedded MgmtDialog; null when the key is
        /// absent or null, so an id of 0 stays distinct from no dialog.
        /// </summary>
        [JsonPropertyName("dialogId")]
        public int? DialogId { get; set; }
        [JsonPropertyName("dialogAction")]
        public string DialogAction { get; set; }
        [JsonPropertyName("exportType")]
        public string ExportType { get; set; }
        [JsonPropertyName("condition")]
        public string Condition { get; set; }
        [JsonPropertyName("showInToolbar")]
        public bool ShowInToolbar { get; set; }
        [JsonPropertyName("showInContextMenu")]
        public bool ShowInContextMenu { get; set; }
        [JsonPropertyName("useWholeView")]
        public bool UseWholeView { get; set; }
        [JsonPropertyName("availableExpression")]
        public string AvailableExpression { get; set; }
        /// <summary>
        /// A label separate from DisplayName; nothing here falls back to DisplayName when it is
        /// null.
        /// </summary>
        [JsonPropertyName("contextMenuDisplayName")]
        public string ContextMenuDisplayName { get; set; }
        [JsonPropertyName("iconName")]
        public string IconName { get; set; }
        [JsonPropertyName("isDefault")]
        public bool IsDefault { get; set; }
        [JsonPropertyName("groupName")]
        public string GroupName { get; set; }
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
    }
}
