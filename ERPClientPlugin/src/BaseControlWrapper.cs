/*
 * Abstract base for the plugin's config item control wrappers. It holds the ERPConnection for
 * subclasses and exposes the lock, edit and command hooks as settable properties. It supplies
 * overridable defaults: no changes, default toolbar items shown, no extra toolbar items.
 * Subclasses must implement CreateControl.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP {
    internal abstract class BaseControlWrapper : IConfigItemControlWrapper {

        protected ERPConnection m_Connection;

        internal BaseControlWrapper(ERPConnection connection) {
            m_Connection = connection;
            LockId = string.Empty;
        }

        public string LockId { get; set; }
        public virtual bool IsEditable { get; set; }

        public Action AcquireLockCommand { get; set; }
        public Action ReleaseLockCommand { get; set; }

        public virtual bool HasChanges { get { return false; } }
        public ICommand SaveCommand { get; set; }
        public ICommand RevertCommand { get; set; }
        public ICommand RevertToDefaultCommand { get; set; }

        public virtual void DisposeControl() { }

        public abstract FrameworkElement CreateControl();

        public virtual void Update() { }

        public virtual bool ShowDefaultToolbarItems { get { return true; } }
        public virtual ObservableCollection<IToolbarItemModel> AdditionalToolbarItems { get { return null; } }

        /// <summary>
        /// Each read invokes the factory delegate, so a new collection may be built every time;
        /// with no delegate set the result is null.
        /// </summary>
        public virtual ObservableCollection<IContextMenuItemModel> ContextMenuItems
            => AdditionalContextMenuItems?.Invoke();
        internal virtual Func<ObservableCollection<IContextMenuItemModel>> AdditionalContextMenuItems { get; set; }

        /// <summary>
        /// Returns true when either stamp is missing, else only when newValue is strictly later;
        /// equal stamps give false.
        /// </summary>
        protected bool CheckTimeStamps(DateTime? currentValue, DateTime? newValue) {
            if (!currentValue.HasValue || !newValue.HasValue)
                return true;

            return newValue > currentValue;
        }

    }

}
