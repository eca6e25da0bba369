/*
 * Describes one action offered on a view: its kind, name and parameter, the dialog it refers to,
 * where it comes from, optional export and barcode settings, and how it is shown in toolbar,
 * context menu and groups. Most members are stored through BindableClass by property name;
 * ShowDialog alone is computed from DialogAction and ShowDialogOnAction.
 * ERPRootProperties.RootActions uses the same type for actions at the root.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    public class ERPViewAction : BindableClass {
        public int DialogRef {
            get {
                return GetProperty<int>(nameof(DialogRef));
            }

            set {
                SetProperty(value, nameof(DialogRef));
            }
        }

        /// <summary>
        /// ActionName and ActionParameter are plain strings; nothing here checks them against
        /// ActionType.
        /// </summary>
        public ERPActionType ActionType {
            get {
                return GetProperty<ERPActionType>(nameof(ActionType));
            }

            set {
                SetProperty(value, nameof(ActionType));
            }
        }

        public string ActionName {
            get {
                return GetProperty<string>(nameof(ActionName));
            }

            set {
                SetProperty(value, nameof(ActionName));
            }
        }

        public string ActionParameter {
            get {
                return GetProperty<string>(nameof(ActionParameter));
            }

            set {
                SetProperty(value, nameof(ActionParameter));
            }
        }

        /// <summary>
        /// Nullable, so a missing value stays null instead of becoming 0; readers must handle null.
        /// </summary>
        public int? ActionCompatiblity {
            get {
                return GetProperty<int?>(nameof(ActionCompatiblity));
            }

            set {
                SetProperty(value, nameof(ActionCompatiblity));
            }

        }

        public int SourceId {
            get {
                return GetProperty<int>(nameof(SourceId));
            }

            set {
                SetProperty(value, nameof(SourceId));
            }
        }

        public string SourceName {
            get {
                return GetProperty<string>(nameof(SourceName));
            }

            set {
                SetProperty(value, nameof(SourceName));
            }
        }

        public string DisplayName {
            get {
                return GetProperty<string>(nameof(DisplayName));
            }

            set {
                SetProperty(value, nameof(DisplayName));
            }
        }

        /// <summary>
        /// Optional; nothing here requires ExportConfig or BarcodeConfig to be set for any
        /// ActionType.
        /// </summary>
        public ERPExportConfig ExportConfig {
            get {
                return GetProperty<ERPExportConfig>(nameof(ExportConfig));
            }

            set {
                SetProperty(value, nameof(ExportConfig));
            }
        }

        public ERPBarcodeConfig BarcodeConfig {
            get {
                return GetProperty<ERPBarcodeConfig>(nameof(BarcodeConfig));
            }

            set {
                SetProperty(value, nameof(BarcodeConfig));
            }
        }

        /// <summary>
        /// ConditionField and VisibleField are plain strings; this class does not evaluate them.
        /// </summary>
        public string ConditionField {
            get {
                return GetProperty<string>(nameof(ConditionField));
            }

            set {
                SetProperty(value, nameof(ConditionField));
            }
        }

        public string VisibleField {
            get {
                return GetProperty<string>(nameof(VisibleField));
            }

            set {
                SetProperty(value, nameof(VisibleField));
            }
        }

        /// <summary>
        /// Stored apart from DisplayName; nothing here falls back from one to the other when it is
        /// empty.
        /// </summary>
        public string ContextMenuDisplayName {
            get {
                return GetProperty<string>(nameof(ContextMenuDisplayName));
            }

            set {
                SetProperty(value, nameof(ContextMenuDisplayName));
            }
        }

        /// <summary>
        /// Also drives ShowDialog below: an empty or whitespace value makes ShowDialog true.
        /// </summary>
        public string DialogAction {
            get {
                return GetProperty<string>(nameof(DialogAction));
            }

            set {
                SetProperty(value, nameof(DialogAction));
            }
        }

        public bool ShowDialogOnAction {
            get {
                return GetProperty<bool>(nameof(ShowDialogOnAction));
            }
            set {
                SetProperty(value, nameof(ShowDialogOnAction));
            }
        }

        /// <summary>
        /// Computed on each read, not stored: true when DialogAction is null, empty or whitespace,
        /// otherwise equal to ShowDialogOnAction. For example, a null DialogAction gives true
        /// whatever the flag; DialogAction "Save" with ShowDialogOnAction false gives false, and
        /// with it true gives true. No setter here raises a change notice under the name
        /// ShowDialog, so these setters do not tell bindings to it when its inputs change.
        /// </summary>
        public bool ShowDialog {
            get {
                return string.IsNullOrWhiteSpace(this.DialogAction) || this.ShowDialogOnAction;
            }
        }

        public string IconName {
            get {
                return GetProperty<string>(nameof(IconName));
            }

            set {
                SetProperty(value, nameof(IconName));
            }
        }

        /// <summary>
        /// ShowInToolbar and ShowInContextMenu are independent; an action with both false is still
        /// accepted here.
        /// </summary>
        public bool ShowInToolbar {
            get {
                return GetProperty<bool>(nameof(ShowInToolbar));
            }

            set {
                SetProperty(value, nameof(ShowInToolbar));
            }
        }

        public bool ShowInContextMenu {
            get {
                return GetProperty<bool>(nameof(ShowInContextMenu));
            }

            set {
                SetProperty(value, nameof(ShowInContextMenu));
            }
        }

        /// <summary>
        /// UseWholeView, IsDefault and SingleEntityOnly are plain flags; nothing here stops more
        /// than one action in a list from having IsDefault set.
        /// </summary>
        public bool UseWholeView {
            get {
                return GetProperty<bool>(nameof(UseWholeView));
            }

            set {
                SetProperty(value, nameof(UseWholeView));
            }
        }

        public bool IsDefault {
            get {
                return GetProperty<bool>(nameof(IsDefault));
            }

            set {
                SetProperty(value, nameof(IsDefault));
            }
        }

        /// <summary>
        /// Free string; nothing here checks it against a list of groups.
        /// </summary>
        public string GroupName {
            get {
                return GetProperty<string>(nameof(GroupName));
            }

            set {
                SetProperty(value, nameof(GroupName));
            }
        }

        public bool SingleEntityOnly {
            get {
                return GetProperty<bool>(nameof(SingleEntityOnly));
            }

            set {
                SetProperty(value, nameof(SingleEntityOnly));
            }
        }

        /// <summary>
        /// Kept as one string and not parsed here.
        /// </summary>
        public string ExtendedConfiguration {
            get {
                return GetProperty<string>(nameof(ExtendedConfiguration));
            }

            set {
                SetProperty(value, nameof(ExtendedConfiguration));
            }
        }
        
    }
}
