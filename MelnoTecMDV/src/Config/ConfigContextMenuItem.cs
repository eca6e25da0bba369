/*
 * Context menu entry model with bindable name, icon, highlight and tooltip. Its order index is
 * fixed at 0, and it is always visible and never a separator. The enabled state comes from
 * FixedIsEnabled when that has a value, and otherwise from the command. MenuActions starts as an
 * empty sequence of sub-items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using MelnoTec.Common;
using MelnoTec.Common.GUI;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm.POCO;
namespace TorroNix.Config {
    internal class ConfigContextMenuItem : ViewModelBase, IContextMenuItemModel {
        public ConfigContextMenuItem() {
        }
        public string Name {
            get {
                return GetValue<string>(nameof(Name));
            }
            set {
                SetValue(value, nameof(Name));
            }
        }
        public string IconName {
            get {
                return GetValue<string>(nameof(IconName));
            }
            set {
                SetValue(value, nameof(IconName));
            }
        }
        public bool Highlight {
            get {
                return GetValue<bool>(nameof(Highlight));
            }
            set {
                SetValue(value, nameof(Highlight));
            }
        }
        public string ToolTip {
            get {
                return GetValue<string>(nameof(ToolTip));
            }
            set {
                SetValue(value, nameof(ToolTip));
            }
        }
        public ICommand Command { get; set; }
        public IEnumerable<IContextMenuItemModel> MenuActions { get; set; } = Enumerable.Empty<IContextMenuItemModel>();
        public int OrderIndex { get { return 0; } }
        public bool IsVisible { get { return true; } }
        public bool IsSeparator { get { return false; } }
        /// <summary>
        /// This is a plain computed getter with no change notification of its own, so a binding
        /// sees a new value only when it reads the property again.
        /// </summary>
        public bool IsEnabled {
            get {
                // A fixed value overrides the command even when the command could execute. Without
                // one, the state comes from CanExecute(null), and it is false when no command is
                // set.
                if (FixedIsEnabled != null)
                    return FixedIsEnabled ?? false;
                return Command?.CanExecute(null) ?? false;
            }
        }
        // if set, this value is used instead of the command's state
        public bool? FixedIsEnabled { get; set; }
    }
}
