namespace TorroNix.Config
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using MelnoTec.Common;
    using MelnoTec.Common.WPF;
    using MelnoTec.Common.WPF.TreeView;
    using MelnoTec.DMS.ClientPlugin.API;
    using MelnoTec.SME.GUI;
    using MelnoTec.DMS.Connection;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.UI;
    using Message = TorroNix.Message;

    /// <summary>
    /// Base class for all config tree items
    /// </summary>
    abstract class ConfigTreeItemBase : ViewModelBase, IDynTreeItem, IDisposable
    {
        private bool disposedValue;
        private readonly string DefaultCaption = tr._("Client Administration");

        /// <summary>
        /// Joins a parent's id and a child's part in the ids of the tree's items (ConfigWindow.Show finds a node by such a
        /// path, e.g. "&lt;server id&gt;/user").
        /// </summary>
        protected const string TreeIdSeperator = "/";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="id">Config Id</param>
        /// <param name="name">Config name</param>
        public ConfigTreeItemBase(ConfigModel model, string id, string name)
        {
            Id = id;
            Name = name;
            Parent = null;
            Model = model;
            // Empty LockId means the item is not lockable: CanAcquireLock stays false and HasLock
            // can never be true.
            LockId = string.Empty;
            
            // Prepare commands
            SaveCommand = new DelegateCommand(PerformSave, () => CanSave);
            RevertCommand = new DelegateCommand(PerformRollback, () => CanRollback);
            RevertToDefaultCommand = new DelegateCommand(PerformRevertToDefault, () => CanRevertToDefault);
            AcquireLockCommand = new DelegateCommand(PerformAquireLock, () => CanAcquireLock);
        }
        
        /// <summary>
        /// Child items share the parent's model, so lock state and helper service are common to the
        /// whole tree.
        /// </summary>
        public ConfigTreeItemBase(ConfigTreeItemBase parent, string id, string name)
            : this(parent.Model, id, name)
        {
            Parent = parent;
        }

        /// <summary>
        /// Config Id
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Config Lock Id
        /// </summary>
        public string LockId { get; protected set; }

        /// <summary>
        /// Show default tool bar items
        /// </summary>
        public virtual bool ShowDefaultToolbarItems { get { return true; } }

        /// <summary>
        /// Additional tool bar items (may be null)
        /// </summary>
        public virtual ObservableCollection<IToolbarItemModel> AdditionalToolbarItems { get { return null; } }

        /// <summary>
        /// Context Menu Items (may be null)
        /// </summary>
        public virtual ObservableCollection<IContextMenuItemModel> ContextMenuItems { get { return null; } }

        /// <summary>
        /// Item name
        /// </summary>
        public virtual string Name { get { return GetProperty(() => Name); } set { SetProperty(() => Name, value); } }

        /// <summary>
        /// Model
        /// </summary>
        public ConfigModel Model { get { return GetProperty(() => Model); } private set { SetProperty(() => Model, value); } }

        /// <summary>
        /// Parent
        /// </summary>
        public IDynTreeItem Parent { get { return GetProperty(() => Parent); } private set { SetProperty(() => Parent, value); } }

        /// <summary>
        /// Icon name
        /// </summary>
        public string IconName { get { return GetProperty(() => IconName); } set { SetProperty(() => IconName, value); } }

        /// <summary>
        /// Loading indicator (true = show loading indicator)
        /// </summary>
        public bool IsLoading { get { return GetProperty(() => IsLoading); } set { SetProperty(() => IsLoading, value); } }

        /// <summary>
        /// Check if this item is currently expanded
        /// </summary>
        public bool IsExpanded
        {
            get { return GetProperty(() => IsExpanded); }
            set {
                if (SetProperty(() => IsExpanded, value))
                {
                    IsExpandedChanged();
                }
            }
        }

        /// <summary>
        /// Called when the expanded state has changed
        /// </summary>
        protected virtual void IsExpandedChanged()
        {
        }

        /// <summary>
        /// Item childs
        /// </summary>
        public virtual ObservableCollection<IDynTreeItem> ChildItems { get { return null; } }

        /// <summary>
        /// Check if this item has childs
        /// </summary>
        public virtual bool HasChildren
        {
            get
            {
                ObservableCollection<IDynTreeItem> childs = ChildItems;
                if (childs == null)
                {
                    return false;
                }

                // Evaluated on every access; ChildItems is virtual and may be recreated, so
                // nothing is cached.
                return childs.Any();
            }
        }

        /// <summary>
        /// Sort index 
        /// </summary>
        public virtual int SortIndex { get { return 100; } }

        /// <summary>
        /// Check if the configuration has been modified (=needs saving)
        /// </summary>
        public virtual bool HasChanged { get { return false; } }

        /// <summary>
        /// Check if the item allows saving
        /// </summary>
        public virtual bool CanSave { get { return HasChanged; } }

        /// <summary>
        /// Check if the item allows rollback
        /// </summary>
        public virtual bool CanRollback { get { return HasChanged; } }

        /// <summary>
        /// Check if the item allows revert to default
        /// </summary>
        public virtual bool CanRevertToDefault { get { return false; } }

        /// <summary>
        /// Check if the item allows acquiring the config lock
        /// </summary>
        public virtual bool CanAcquireLock { get { return !String.IsNullOrEmpty(LockId); } }

        /// <summary>
        /// Info text if the config item is not lockable or if the lock is not acquired
        /// </summary>
        public virtual string UnlockedInfoText { get { return null; } }

        /// <summary>
        /// Parameterless overload exists so SaveCommand can bind to it; saving from the toolbar
        /// passes false, so errors are not meant to propagate as exceptions.
        /// </summary>
        private void PerformSave()
        {
            PerformSave(false);
        }

        /// <summary>
        /// Save modified settings
        /// </summary>
        public virtual void PerformSave(bool allowException)
        {
        }

        /// <summary>
        /// Rollback modified settings
        /// </summary>
        public virtual void PerformRollback()
        {
        }

        /// <summary>
        /// Revert all settings to the default value
        /// </summary>
        public virtual void PerformRevertToDefault()
        {
        }

        /// <summary>
        /// Aquire configuration lock
        /// </summary>
        public virtual void PerformAquireLock()
        {
            // Only claims the lock when it is not already held by this item; the property change
            // is raised either way so the view re-reads HasLock after any attempt.
            if (!HasLock)
            {
                Model.CurrentLock = LockId;
            }
            RaisePropertyChanged(nameof(HasLock));
        }

        /// <summary>
        /// Release configuration lock
        /// </summary>
        public virtual bool PerformReleaseLock()
        {
            // Clears the shared lock only when this item holds it, so releasing from an item that
            // does not own the lock leaves another item's lock untouched. Always reports success.
            if (HasLock)
            {
                Model.CurrentLock = string.Empty;
            }
            RaisePropertyChanged(nameof(HasLock));
            return true;
        }

        /// <summary>
        /// Check if this item has the config lock
        /// </summary>
        public virtual bool HasLock
        { 
            get
            {
                // The lock is a single string on the model shared by all items; an item holds it
                // only when that string is non-empty and matches its own LockId exactly (ordinal,
                // case-sensitive). An item with an empty LockId therefore never holds the lock.
                if (String.IsNullOrEmpty(Model.CurrentLock) || String.Compare(Model.CurrentLock, LockId) != 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Get the edit page control
        /// </summary>
        public virtual System.Windows.FrameworkElement EditControl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Dispose edit control
        /// </summary>
        public virtual void DisposeEditControl()
        { }

        /// <summary>
        /// Save command
        /// </summary>
        public virtual DelegateCommand SaveCommand { get { return GetProperty(() => SaveCommand); } set { SetProperty(() => SaveCommand, value); } }

        /// <summary>
        /// Rollback command
        /// </summary>
        public virtual DelegateCommand RevertCommand { get { return GetProperty(() => RevertCommand); } set { SetProperty(() => RevertCommand, value); } }

        /// <summary>
        /// Revert to default command
        /// </summary>
        public virtual DelegateCommand RevertToDefaultCommand { get { return GetProperty(() => RevertToDefaultCommand); } set { SetProperty(() => RevertToDefaultCommand, value); } }

        /// <summary>
        /// Acquire Lock command
        /// </summary>
        public virtual DelegateCommand AcquireLockCommand { get { return GetProperty(() => AcquireLockCommand); } set { SetProperty(() => AcquireLockCommand, value); } }


        public override bool Equals(object obj)
        {
            // Equality is by concrete type plus Id, so two different item classes with the same Id
            // are distinct tree nodes.
            if (!(obj is ConfigTreeItemBase))
            {
                return false;
            }
            ConfigTreeItemBase otherGroup = obj as ConfigTreeItemBase;
            if (otherGroup.GetType() != GetType())
            {
                return false;
            }

            if (otherGroup.Id != Id)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Must stay consistent with Equals: combines the runtime type and Id. Id must not be
            // null here or this throws.
            return GetType().GetHashCode() + Id.GetHashCode();
        }

        protected ISMEHelperService HelperService
        {
            get { return Model.HelperService; }
        }

        protected void ShowMessage(string message)
        {
            Message.Info(HelperService, message);
        }

        protected void ShowMessage(string message, string caption)
        {
            var win = HelperService as IParentWindow;
            if (win != null)
            {
                // An empty or null caption falls back to the default administration caption. If
                // the helper service is not an IParentWindow, nothing is shown.
                win.ShowMessage(message, !String.IsNullOrEmpty(caption) ? caption : DefaultCaption,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, System.Windows.MessageBoxResult.None);
            }
        }

        protected void ShowError(string message)
        {
            Message.ErrorBox(HelperService, message);
        }

        protected void ShowError(string message, string caption)
        {
            var win = HelperService as IParentWindow;
            if (win != null)
            {
                // Same fallback as ShowMessage, but with the error icon; silently does nothing
                // when no parent window is available.
                win.ShowMessage(message, !String.IsNullOrEmpty(caption) ? caption : DefaultCaption,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.None);
            }
        }
        
        protected void ShowSaveError(string error)
        {
            ShowError(tr._("Error trying to save configuration.\r\n{0}", error));
        }

        /// <summary>
        /// Recursive depth-first search through ChildItems; only children deriving from
        /// ConfigTreeItemBase are descended into, so other IDynTreeItem children end the search on
        /// that branch.
        /// </summary>
        internal bool IsCandidateOrCandidateIsChild(IDynTreeItem candidate)
        {
            if (candidate == null)
                return false;
            if (candidate == this)
                return true;
            if (ChildItems != null)
            {
                foreach (var v in ChildItems)
                {
                    ConfigTreeItemBase b = v as ConfigTreeItemBase;
                    if (b != null && b.IsCandidateOrCandidateIsChild(candidate))
                        return true;
                }
            }
            return false;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only managed cleanup runs; disposedValue makes repeated Dispose calls a
                    // no-op.
                    ServiceContainer?.Clear();
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
    }
}
