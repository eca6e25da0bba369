/*
 * Presents a plugin configuration item as a node in the configuration tree. It mirrors the item's
 * child items as nested nodes of the same class, and it forwards save, revert, revert-to-default
 * and lock actions to the item's control wrapper. The constructor builds the child list and takes
 * the icon, sort index and wrapper from the item. It then subscribes weakly to four sources: the
 * child collection, the item's UpdateItem event, the item's PropertyChanged event and the shared
 * Model's PropertyChanged event. Dispose removes the same four. Events from the item can arrive
 * off the UI thread and are re-queued through the dispatcher before they touch tree state. The
 * commands built by SetControlWrapper can only execute while HasLock is true, so a user must take
 * the lock before editing.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Common;
using MelnoTec.Common.WPF.TreeView;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace TorroNix.Config
{
    class ServerPluginConfigItem : ConfigTreeItemBase
    {
        private LinkedCollectionsTreeItem<IConfigItem, ServerPluginConfigItem> _child;
        private IConfigItemControlWrapper _controlWrapper;

        /// <summary>
        /// Sort position taken from the item; 0 is treated as unset and SortIndex then falls back
        /// to the base value.
        /// </summary>
        private int sortIndex;

        private IConfigItem _configItem;

        private String _serverId;

        /// <summary>
        /// Cached edit control. EditControl creates it lazily and DisposeEditControl clears it.
        /// </summary>
        FrameworkElement UserControl;

        /// <summary>
        /// The node id is the parent id, TreeIdSeperator and the item id, so ids along a path stay
        /// unique. For example, parent "srv" and item "mail" give "srv", the separator, then
        /// "mail".
        /// </summary>
        public ServerPluginConfigItem(
            ConfigTreeItemBase parent
            , string serverId
            , IConfigItem item)
            : base(parent, parent.Id + TreeIdSeperator + item.Id, item.Name)
        {
            _serverId = serverId;
            // Children start empty and are filled by Update(item). They match on
            // "<this id>/childId", the same id form passed to the base constructor, so an existing
            // child is updated in place rather than recreated.
            _child = new LinkedCollectionsTreeItem<IConfigItem, ServerPluginConfigItem>(
                new List<IConfigItem>()   // empty start      
                , (a, b) => Id + TreeIdSeperator + a.Id == b.Id
                , a => new ServerPluginConfigItem(this, _serverId, a)
                , (a, b) => b.Update(a));
            _configItem = item;

            if (item != null)
            {
                IconName = item.ImageName;
                sortIndex = item.SortIndex;
                SetControlWrapper(item.ControlWrapper);
            }

            // This must follow SetControlWrapper: before that call _controlWrapper is null and
            // Update() does nothing.
            Update();

            // Each child created here runs this same constructor, so the whole subtree of the item
            // is built recursively.
            Update(item);
            // Weak subscriptions mean the item and the collection do not keep this node alive.
            // Dispose removes exactly these four handlers.
            WeakEventManager<ObservableCollection<IDynTreeItem>, NotifyCollectionChangedEventArgs>.AddHandler(_child.Collection, nameof(_child.Collection.CollectionChanged), CollectionChanged);
            WeakEventManager<IConfigItem, EventArgs>.AddHandler(_configItem, nameof(_configItem.UpdateItem), ModifiedHandler);
            PropertyChangedEventManager.AddHandler(_configItem, ConfigItemPropertyChanged, string.Empty);
            // Watches the shared model so that changes to IsEditable reach the wrapper in
            // BaseModelPropertyChanged.
            PropertyChangedEventManager.AddHandler(base.Model, BaseModelPropertyChanged, string.Empty);
        }


        private void SetControlWrapper(IConfigItemControlWrapper cw)
        {
            // The cached control belongs to the previous wrapper, so it is disposed before the new
            // wrapper is stored; otherwise EditControl would keep returning the old control.
            DisposeEditControl();
            _controlWrapper = cw;

            if (_controlWrapper != null)
            {
                if (_controlWrapper.SaveCommand != null)
                {
                    SaveCommand = new DelegateCommand(() =>
                        {
                            PerformCommand(_controlWrapper.SaveCommand);

                        }, () => { return HasLock && _controlWrapper.HasChanges && _controlWrapper.SaveCommand.CanExecute(null); }
                    );
                }
                else
                {
                    SaveCommand = null;
                }

                if (_controlWrapper.RevertCommand != null)
                {
                    RevertCommand = new DelegateCommand(() =>
                    {
                        PerformCommand(_controlWrapper.RevertCommand);
                    }, () => { return HasLock && _controlWrapper.HasChanges && _controlWrapper.RevertCommand.CanExecute(null); }
                    );
                }
                else
                {
                    RevertCommand = null;
                }

                if (_controlWrapper.RevertToDefaultCommand != null)
                {
                    RevertToDefaultCommand = new DelegateCommand(() =>
                    {
                        PerformCommand(_controlWrapper.RevertToDefaultCommand);

                    }, () => { return HasLock && _controlWrapper.RevertToDefaultCommand.CanExecute(null); }
                );
                }
                else
                {
                    RevertToDefaultCommand = null;
                }

                // The lock command is offered only when the wrapper names a non-empty lock id.
                // PerformAquireLock toggles, so the same command also releases the lock.
                if (!string.IsNullOrEmpty(_controlWrapper.LockId))
                {
                    LockId = _controlWrapper.LockId;
                    AcquireLockCommand = new DelegateCommand(() => { PerformAquireLock(); });
                }
                else
                {
                    LockId = null;
                    AcquireLockCommand = null;
                }
            }
            else
            {
                SaveCommand = null;
                RevertCommand = null;
                RevertToDefaultCommand = null;
                LockId = null;
                AcquireLockCommand = null;
            }
            // Tells the view to read EditControl again, which then lazily creates the control of
            // the new wrapper.
            base.RaisePropertiesChanged(nameof(EditControl));
        }

        /// <summary>
        /// Any change to the linked child collection is reported as a change of ChildItems.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.RaisePropertyChanged(nameof(ChildItems));

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                WeakEventManager<ObservableCollection<IDynTreeItem>, NotifyCollectionChangedEventArgs>.RemoveHandler(_child.Collection, nameof(_child.Collection.CollectionChanged), CollectionChanged);
                WeakEventManager<IConfigItem, EventArgs>.RemoveHandler(_configItem, nameof(_configItem.UpdateItem), ModifiedHandler);
                PropertyChangedEventManager.RemoveHandler(_configItem, ConfigItemPropertyChanged, string.Empty);
                PropertyChangedEventManager.RemoveHandler(base.Model, BaseModelPropertyChanged, string.Empty);

            }
            base.Dispose(disposing);
        }

        #region All that override-stuff


        /// <summary>
        /// Toolbar items, the default-toolbar flag and context menu items come from the wrapper
        /// when one is set, otherwise from the base class.
        /// </summary>
        public override ObservableCollection<IToolbarItemModel> AdditionalToolbarItems
        {
            get
            {
                if (_controlWrapper != null)
                {
                    return _controlWrapper.AdditionalToolbarItems;
                }
                return base.AdditionalToolbarItems;
            }
        }

        public override bool ShowDefaultToolbarItems
        {
            get
            {
                if (_controlWrapper != null)
                {
                    return _controlWrapper.ShowDefaultToolbarItems;
                }
                return base.ShowDefaultToolbarItems;
            }
        }
        public override ObservableCollection<IContextMenuItemModel> ContextMenuItems
        {
            get
            {
                if (_controlWrapper != null)
                {
                    return _controlWrapper.ContextMenuItems;
                }
                return base.ContextMenuItems;
            }
        }
        #endregion
        private void ModifiedHandler(object sender, EventArgs e)
        {
            // If HelperService is null, the ?. expression yields null rather than false, so Update
            // runs directly on the current thread.
            if (HelperService?.ThreadDispatcher.CheckAccess() == false)
            {
                HelperService.ThreadDispatcher.BeginInvoke(new Action(() =>
                {
                    Update();
                }));
            }
            else
            {
                Update();
            }
        }

        /// <summary>
        /// Name and ImageName are copied on the UI thread. A new ControlWrapper rebuilds the
        /// commands and the edit control. All other property names are ignored.
        /// </summary>
        private void ConfigItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IConfigItem.Name):
                case nameof(IConfigItem.ImageName):
                    if (HelperService?.ThreadDispatcher.CheckAccess() == false)
                    {
                        HelperService.ThreadDispatcher.BeginInvoke(new Action(() =>
                        {
                            Name = _configItem.Name;
                            IconName = _configItem.ImageName;
                        }));
                    }
                    else
                    {
                        Name = _configItem.Name;
                        IconName = _configItem.ImageName;
                    }
                    break;

                case nameof(IConfigItem.ControlWrapper):

                    SetControlWrapper(_configItem?.ControlWrapper);
                    break;
            }
        }

        private void Update()
        {
            if (_controlWrapper != null)
            {
                _controlWrapper.Update();
            }
        }

        /// <summary>
        /// Replaces the source list of the children. Existing nodes whose id matches are updated
        /// through the comparer lambda, which calls this method on them, so the refresh reaches the
        /// whole subtree.
        /// </summary>
        internal void Update(IConfigItem cItem)
        {
            _child.ChangeCollection(cItem.ChildItems);
        }

        private void BaseModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_controlWrapper != null && e.PropertyName.Equals(nameof(Model.IsEditable)))
            {
                // The wrapper's IsEditable is set from HasLock, not from the model's IsEditable
                // value, so the editor follows lock ownership.
                _controlWrapper.IsEditable = HasLock;
            }
        }

        #region ROV/Override-Getter

        public override ObservableCollection<IDynTreeItem> ChildItems
        {
            get
            {
                return _child.Collection;
            }
        }
        public override FrameworkElement EditControl
        {
            get
            {
                // The control is created once and reused on later gets until DisposeEditControl
                // clears the cache.
                if (UserControl == null && _controlWrapper != null)
                {
                    UserControl = _controlWrapper.CreateControl();
                }
                return UserControl;
            }
        }
        public override void DisposeEditControl()
        {
            if (_controlWrapper != null)
            {
                _controlWrapper.DisposeControl();
                // The cache is cleared only when a wrapper exists.
                UserControl = null;
            }
            base.DisposeEditControl();
        }

        public override int SortIndex
        {
            get
            {
                if (sortIndex != 0)
                {
                    return sortIndex;
                }
                return base.SortIndex;
            }
        }

        public override bool HasChanged
        {
            get
            {
                // Returns false without a wrapper, since the null-conditional makes the comparison
                // false.
                return _controlWrapper?.HasChanges == true;
            }
        }


        #endregion
        #region ServerPlugin-Command-Emulation

        /// <summary>
        /// Routed through PerformCommand, so a failing revert is shown to the user rather than
        /// thrown.
        /// </summary>
        public override void PerformRollback()
        {
            if (_controlWrapper?.RevertCommand != null)
            {
                PerformCommand(_controlWrapper.RevertCommand);
            }
        }

        /// <summary>
        /// Calls Execute directly without the CanExecute lock gate. When allowException is true,
        /// the caller receives the exception; otherwise only its message is shown.
        /// </summary>
        public override void PerformSave(Boolean allowException)
        {
            try
            {
                if (_controlWrapper?.SaveCommand != null)
                {
                    _controlWrapper.SaveCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                if (allowException)
                {
                    throw;
                }

                ShowSaveError(ex.Message);
            }


        }
        /// <summary>
        /// Executes without checking CanExecute. A null command does nothing, and any exception is
        /// shown with the message of its unwrapped form.
        /// </summary>
        public void PerformCommand(System.Windows.Input.ICommand command)
        {
            try
            {
                if (command != null)
                {
                    command.Execute(null);
                }
            }
            catch (Exception ex)
            {
                ShowError(tr._("Fehler beim ausführen der Aktion:{0}", ex.Unwrap().Message));
            }
        }

        /// <summary>
        /// Toggles the lock. Without the lock, the wrapper lock is taken first, then the base lock.
        /// With the lock, pending changes are handled before release.
        /// </summary>
        public override void PerformAquireLock()
        {
            if (HasLock == false)
            {
                try
                {
                    _controlWrapper?.AcquireLockCommand?.Invoke();
                    base.PerformAquireLock();
                }
                catch (Exception ex)
                {
                    // Releases the lock to undo a wrapper lock that may have succeeded before a
                    // later step failed. An AlreadyOpen error adds the server's SubMessage to the
                    // text.
                    PerformReleaseLock();
                    if (ex is MelnoTec.DMS.Connection.DMSException de && de.Type == MelnoTec.DMS.Connection.Types.RequestResultType.AlreadyOpen)
                    {
                        ShowError(tr._("Option \"{0}\" ist bereits durch einen anderen Benutzer geöffnet.\n\n{1}", _configItem.Name, de.SubMessage));

                    }
                    else
                    {
                        ShowError(tr._("Sperren der Option \"{0}\" ist fehlgeschlagen.\n\n{1}", _configItem.Name, ex.Message));
                    }

                }
            }
            else
            {
                // Only the selected node matters: if it is this node or below it and has unsaved
                // changes, the user is asked to save.
                ConfigTreeItemBase candidate = Model.SelectedTreeItem;
                if (IsCandidateOrCandidateIsChild(candidate) && candidate.HasChanged)
                {
                    if (Model.AskForSave(candidate, false) == false)
                    {
                        // A false answer from AskForSave cancels the release, and the lock is
                        // kept.
                        return;
                    }
                    // Changes still present after the dialog are rolled back so that nothing
                    // unsaved remains once the lock is gone.
                    if (candidate.HasChanged)
                    {
                        candidate.PerformRollback();
                    }
                }
                PerformReleaseLock();
            }

        }
        /// <summary>
        /// The wrapper lock is released before the base lock. A failure is shown and reported as
        /// false instead of being thrown.
        /// </summary>
        public override Boolean PerformReleaseLock()
        {
            try
            {
                _controlWrapper?.ReleaseLockCommand?.Invoke();
                return base.PerformReleaseLock();
            }
            catch (Exception ex)
            {
                ShowError(tr._("Entsperren der Option \"{0}\" ist fehlgeschlagen.\n\n{1}", _configItem.Name, ex.Message));
                return false;
            }
        }
        #endregion
    }
}
