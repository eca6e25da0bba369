/*
 * Backs the settings view. It holds a tree whose root has a local item and one node per cloud or
 * server connection. It exposes the selected item's edit control, toolbar and context menu items
 * and lock state for binding. Selecting an item moves a PropertyChanged subscription to that item,
 * so later changes on it rebuild the edit control or the menus. While a new edit control is not
 * yet loaded, a wait decorator is shown and kept in the control's Tag until its Loaded event hides
 * it. InitServerConfigItems fills in the server nodes and subscribes to connection events; Dispose
 * unsubscribes them again.
 */
using MelnoTec.Common;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.Common.WPF.Toolbar;
using System.ComponentModel.Composition;
using DevExpress.Mvvm.UI.Interactivity;
using System.Windows.Controls;
using DevExpress.Mvvm.POCO;
using MelnoTec.SME.GUI;
using MelnoTec.Common.WPF.Models;
using Newtonsoft.Json.Linq;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using TorroNix.Collections;
using MelnoTec.DMS.ClientPlugin.API;
using System.Windows.Threading;

namespace TorroNix.Config
{
    class ConfigModel : ViewModelBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// 0 until InitServerConfigItems has run, then 1. It is switched atomically and never
        /// reset, so server nodes are added at most once per instance.
        /// </summary>
        int m_initialized;
        
        /// <summary>
        /// m_LastDecorator is set as Tag on edit controls if they are not yet loaded. It holds the loading
        /// decorator and the status used to show the wait indicator, which is hidden after the control is loaded
        /// </summary>
        Tuple<LoadingDecorator, WaitWindowStatus> m_LastDecorator;

        /// <summary>
        /// The item this model is currently subscribed to through PropertyChanged; kept so the
        /// handler can be removed when the selection moves.
        /// </summary>
        ConfigTreeItemBase m_LastSelectedItem;
        #endregion Fields

        #region Constructors

        public ConfigModel()
        {
            this.RootItem = new ConfigRootItem(this);
            // With no item selected, this fills the toolbar with the four default buttons bound to
            // disabled dummy commands and leaves the context menu empty.
            UpdateMenus(null);

            // CurrentLock starts out null, so setting it to an empty string counts as a change:
            // UpdateLockInfo runs and sets the lock button caption and icon for the unlocked
            // state.
            CurrentLock = String.Empty;
            LockInfoText = String.Empty;
        }

        #endregion Constructors

        #region IDisposable members
        public void Dispose()
        {
            // The static connection events are unhooked first, so no server node is added or
            // removed while the tree is torn down.
            this.CleanUpServerConfigItems();
            this.RootItem.Dispose();
            this.RootItem = null;
            this.m_LastDecorator = null;

            if (EditControl != null)
            {
                // Clearing Tag and DataContext detaches any pending decorator tuple and this model
                // from the control.
                EditControl.Tag = null;
                EditControl.DataContext = null;
                EditControl = null;
            }

            this.ToolbarItems.Clear();
        }
        #endregion IDisposable members

        #region APIHelperService
        public ISMEHelperService HelperService
        {
            get
            {
                // Looked up through the DevExpress service lookup on each access. The result can
                // be null, and several callers guard against that with null-conditional access.
                return this.GetService<ISMEHelperService>();
            }
        }
        #endregion APIHelperService

        #region Properties

        public ConfigTreeItemBase RootItem { get; private set; }

        

        public FrameworkElement EditControl
        {
            get { return GetProperty(() => EditControl); }
            set { SetProperty(() => EditControl, value); }
        }

        public string LockInfoText
        {
            get { return GetProperty(() => LockInfoText); }
            set { SetProperty(() => LockInfoText, value); }
        }

        /// <summary>
        /// When true, the selection change is treated as made by code, so UpdateEditControl shows
        /// no wait decorator and AskForSave shows no prompt.
        /// </summary>
        public bool ProgramaticalNodeChange { get; set; }

        public ConfigTreeItemBase SelectedTreeItem
        {
            get { return GetProperty(() => SelectedTreeItem); }
            set
            {
                // SetProperty returns false when the value is unchanged, so selecting the same
                // item again does nothing here.
                if (SetProperty(() => SelectedTreeItem, value))
                {
                    // Only the selected item is watched: the old handler is removed before the new
                    // one is added, so a previously selected item no longer triggers updates.
                    if (this.m_LastSelectedItem != null)
                    {
                        this.m_LastSelectedItem.PropertyChanged -= UpdateProperties;
                    }

                    this.m_LastSelectedItem = value;

                    if (this.m_LastSelectedItem != null)
                    {
                        this.m_LastSelectedItem.PropertyChanged += UpdateProperties;
                    }

                    // A decorator still showing for the previous control is hidden here, because
                    // that control is being replaced before its Loaded handler has run.
                    if (this.m_LastDecorator != null)
                    {
                        WaitWindow.HideDecorator(this.m_LastDecorator.Item1, this.m_LastDecorator.Item2);
                        this.m_LastDecorator = null;
                    }

                    UpdateEditControl(value);
                    UpdateMenus(value);
                    // Runs last because it reads SelectedTreeItem, which already holds the new
                    // value at this point.
                    UpdateLockInfo();
                }
            }
        }

        private void UpdateEditControl(ConfigTreeItemBase item)
        {
            LoadingDecorator loadingDecorator = this.HelperService?.GetLoadingDecorator();

            FrameworkElement editControl = null;
            try
            {
                // If the item's EditControl getter throws, the exception is logged and editControl
                // stays null, so the view is cleared.
                editControl = item?.EditControl;
            }
            catch(Exception ex)
            {
                Logging.WriteException(ex);
            }

            // The wait indicator appears only for a selection not made by code, whose control
            // exists but is not loaded yet, and only when a loading decorator is available.
            if (!this.ProgramaticalNodeChange && editControl != null && !editControl.IsLoaded && loadingDecorator != null)
            {
                editControl.Loaded += EditControlLoaded;

                WaitWindowStatus waitWindowStatus = new WaitWindowStatus
                {
                    WaitMessage = tr._("Modul wird geladen")
                };
                var tag = new Tuple<LoadingDecorator, WaitWindowStatus>(loadingDecorator, waitWindowStatus);
                // The same tuple goes into the control's Tag and into m_LastDecorator.
                // EditControlLoaded uses the Tag to hide exactly this decorator, and a new
                // selection uses the field to hide it early.
                editControl.Tag = tag;

                WaitWindow.ShowDecorator(loadingDecorator, waitWindowStatus);
                this.m_LastDecorator = tag;
            }

            this.EditControl = editControl;
        }

        private void UpdateProperties(object sender, PropertyChangedEventArgs e)
        {
            // Reacts to the listed property names of the selected item; any other name is ignored.
            switch (e?.PropertyName)
            {
                case nameof(ConfigTreeItemBase.EditControl):
                    // The flag is saved and restored in finally, so it has its earlier value after
                    // the update, even when Invoke throws.
                    bool progSelected = this.ProgramaticalNodeChange;
                    try
                    {
                        // The edit control update goes through the helper service's Invoke instead
                        // of running directly on the thread that raised the event.
                        this.HelperService.Invoke(() => this.UpdateEditControl(sender as ConfigTreeItemBase));
                    }
                    catch(Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                    finally
                    {
                        this.ProgramaticalNodeChange = progSelected;
                    }
                    break;
                case nameof(ConfigTreeItemBase.SaveCommand):
                case nameof(ConfigTreeItemBase.RevertCommand):
                case nameof(ConfigTreeItemBase.RevertToDefaultCommand):
                case nameof(ConfigTreeItemBase.AcquireLockCommand):
                    // Any command change rebuilds the toolbar and the context menu, because
                    // GetDefaultToolbarItems copies the commands into the buttons only when it
                    // builds them.
                    UpdateMenus(sender as ConfigTreeItemBase);
                    break;
                case nameof(ConfigTreeItemBase.AdditionalToolbarItems):
                    UpdateToolbarItems(sender as ConfigTreeItemBase);
                    break;
                case nameof(ConfigTreeItemBase.ContextMenuItems):
                    UpdateContextMenuItems(sender as ConfigTreeItemBase);
                    break;
            }
        }

        public CompositeCollection<IToolbarItem> ToolbarItems { get; } = new CompositeCollection<IToolbarItem>();

        public CompositeCollection<APIContextMenuItemWrapper> ContextMenuItems { get; } = new CompositeCollection<APIContextMenuItemWrapper>();

        private void UpdateMenus(ConfigTreeItemBase item)
        {
            UpdateToolbarItems(item);
            UpdateContextMenuItems(item);
        }

        private void UpdateToolbarItems(ConfigTreeItemBase item)
        {
            // The toolbar is cleared and rebuilt from scratch rather than updated item by item.
            this.ToolbarItems.Clear();

            // A null item counts as showing the defaults; this is how the constructor gets its
            // default buttons.
            if (item?.ShowDefaultToolbarItems ?? true)
            {
                this.ToolbarItems.AddCollection(GetDefaultToolbarItems(item));
            }

            if (item?.AdditionalToolbarItems != null)
            {
                // Additional items are wrapped through a ProxyCollection that maps each
                // IToolbarItemModel to an APIToolbarItemWrapper.
                this.ToolbarItems.AddCollection(new ProxyCollection<APIToolbarItemWrapper, IToolbarItemModel>(item.AdditionalToolbarItems, a => new APIToolbarItemWrapper(a)));
            }
        }

        private void UpdateContextMenuItems(ConfigTreeItemBase item)
        {
            this.ContextMenuItems.Clear();

            if (item?.ContextMenuItems != null)
            {
                // Context menu entries are wrapped the same way, each IContextMenuItemModel
                // becoming an APIContextMenuItemWrapper.
                this.ContextMenuItems.AddCollection(new ProxyCollection<APIContextMenuItemWrapper, IContextMenuItemModel>(item.ContextMenuItems, a => new APIContextMenuItemWrapper(a)));
            }
        }

        private DevExpress.Mvvm.DelegateCommand DummyCommand
        {
            get
            {
                // Each access returns a new command whose CanExecute is false, so a button without
                // a real command appears disabled.
                return new DelegateCommand(() => { }, () => false);
            }
        }

        private IEnumerable<IToolbarItem> GetDefaultToolbarItems(ConfigTreeItemBase item)
        {
            List<IToolbarItem> list = new List<IToolbarItem>();

            //
            // Acquire/leave edit mode

            AcquireLockControlToolbarItem acquireItem = new AcquireLockControlToolbarItem(this);
            // With no selected item, or no command on it, each default button falls back to the
            // disabled dummy command.
            acquireItem.Command = item?.AcquireLockCommand ?? this.DummyCommand;

            list.Add(acquireItem);

            //
            // Save

            ConfigControlToolbarItem Save = new ConfigControlToolbarItem()
            {
                Name = tr._("Einstellungen Übernehmen ..."),
                IconName = "baseline_save_white_18dp.png"
            };

            Save.Command = item?.SaveCommand ?? this.DummyCommand;

            list.Add(Save);

            //
            // Revert

            ConfigControlToolbarItem Revert = new ConfigControlToolbarItem()
            {
                Name = tr._("Einstellungen zurücksetzen"),
                IconName = "baseline_undo_white_18dp.png"
            };

            Revert.Command = item?.RevertCommand ?? this.DummyCommand;

            list.Add(Revert);

            //
            // RevertToDefault

            ConfigControlToolbarItem RevertToDefault = new ConfigControlToolbarItem()
            {
                Name = tr._("Einstellungen auf Standardwert zurücksetzen"),
                IconName = "baseline_restore_white_18dp.png"
            };

            RevertToDefault.Command = item?.RevertToDefaultCommand ?? this.DummyCommand;

            list.Add(RevertToDefault);

            // The list always holds four buttons in a fixed order: lock, save, revert, revert to
            // default.
            return list;
        }

        /// <summary>
        /// Called when the current edit control is loaded. This is where the wait indicator is hidden.
        /// The tag previously set on the control is used for hiding. The code checks if this is still the handled item,
        /// otherwise it would reset the info of another still executing loading process
        /// </summary>
        private void EditControlLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement controlLoaded = sender as FrameworkElement;
            // The handler removes itself, so a control that is loaded again later does not hide
            // anything a second time.
            controlLoaded.Loaded -= EditControlLoaded;

            var constructioninfo = controlLoaded.Tag as Tuple<LoadingDecorator, WaitWindowStatus>;
            if (constructioninfo != null)
            {
                // Hiding is queued on the helper's dispatcher at Background priority instead of
                // being done inline.
                this.HelperService.ThreadDispatcher.BeginInvoke(new Action(() => WaitWindow.HideDecorator(constructioninfo.Item1, constructioninfo.Item2)), DispatcherPriority.Background);
                // A reference comparison: m_LastDecorator is cleared only if no later selection
                // has replaced it.
                if (constructioninfo == this.m_LastDecorator)
                {
                    this.m_LastDecorator = null;
                }
                // remove construction info tag
                controlLoaded.Tag = null;
            }
        }

        #endregion Properties

        /// <summary>
        /// Returns false when the caller should not go on, either because the user cancelled or
        /// because saving threw. For a null or unchanged item, or during a change made by code, no
        /// prompt appears and the result is true.
        /// </summary>
        public bool AskForSave(ConfigTreeItemBase item, bool inShutdown = false)
        {
            bool ret = true;
            
            if (!this.ProgramaticalNodeChange && item != null && item.HasChanged)
            {
                // The dialog falls back to Cancel as its default result.
                var askResult = this.HelperService.ShowMessage(tr._("Möchten Sie die Einstellungen übernehmen?"), tr._("Bestätigen"), MessageButton.YesNoCancel, MessageIcon.Warning, MessageResult.Cancel);

                if (askResult == MessageResult.Yes)
                {
                    try
                    {
                        item.PerformSave(true);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        ret = false;
                        // The error text is shown to the user and the method returns false.
                        this.HelperService.ShowMessage(ex.Message, tr._("Fehler"), MessageButton.OK, MessageIcon.Error);
                    }
                }
                else if (askResult == MessageResult.No)
                {
                    // Outside shutdown, answering No keeps the unsaved edits; only during shutdown
                    // are they rolled back.
                    if (inShutdown)
                    {
                        item.PerformRollback();
                    }
                }
                else if (askResult == MessageResult.Cancel)
                {
                    ret = false;
                }
            }

            try
            {
                // During shutdown, the edit control is disposed only if the prompt did not end in
                // Cancel or a failed save. Errors here are logged and do not change the result.
                if (inShutdown)
                {
                    // In-func dispose edit controls
                    if (ret)
                    {
                        item?.DisposeEditControl();
                    }
                }
            }
            catch(Exception ex)
            {
                Logging.WriteException(ex);
            }

            return ret;
        }

        #region Lock handling
        /// <summary>
        /// Currently active lock cookie for server commands (shared between control instances)
        /// </summary>
        public string CurrentLock
        {
            get { return GetProperty(() => CurrentLock); }
            set
            {
                // The lock info and IsEditable are refreshed only when the value actually changes.
                if (SetProperty(() => CurrentLock, value))
                {
                    UpdateLockInfo();
                    RaisePropertyChanged(nameof(IsEditable));
                }
            }
        }

        /// <summary>A configuration lock is held (pages may be edited while they hold it).</summary>
        public bool IsEditable => !string.IsNullOrEmpty(CurrentLock);

        /// <summary>
        /// Update string for lock button property
        /// </summary>
        void UpdateLockInfo()
        {
            // The button caption and icon depend only on whether this model holds a lock.
            if (!string.IsNullOrEmpty(CurrentLock))
            {
                AcquireLockIconName = "baseline_lock_open_white_18dp.png";
                AcquireLockText = tr._("bearbeiten beenden");
            }
            else
            {
                string iconBase = "baseline_edit_white_18dp.png";
                if (this.SelectedTreeItem != null && !string.IsNullOrEmpty(this.SelectedTreeItem.LockId))
                {
                    // When no lock is held here but the selected item reports a LockId, a suffix
                    // is appended to the icon name.
                    iconBase += "#7FFF0000";
                }

                AcquireLockIconName = iconBase;
                AcquireLockText = tr._("bearbeiten freischalten");
            }

            // Independently of the button, the info text shows a warning with the current button
            // caption whenever the selected item's LockId is set and differs from CurrentLock; for
            // example, an empty CurrentLock and a set LockId give the warning. Otherwise the
            // item's UnlockedInfoText is shown, or empty text.
            if (this.SelectedTreeItem != null && !string.IsNullOrEmpty(this.SelectedTreeItem.LockId) && String.Compare(this.SelectedTreeItem.LockId, CurrentLock) != 0)
            {
                this.LockInfoText = tr._("Die Formulare sind zur Bearbeitung freigegeben. Wenn die Änderungen eines anderen Anwenders nicht sichtbar sind oder nicht gespeichert werden können, drücken Sie bitte die Taste \"{0}\" und starten Sie den Vorgang von vorne.", AcquireLockText);
            }
            else
            {
                this.LockInfoText = this.SelectedTreeItem?.UnlockedInfoText ?? String.Empty;
            }
        }

        public string AcquireLockText
        {
            get { return GetProperty(() => AcquireLockText); }
            set { SetProperty(() => AcquireLockText, value); }
        }

        public string AcquireLockIconName
        {
            get { return GetProperty(() => AcquireLockIconName); }
            set { SetProperty(() => AcquireLockIconName, value); }
        }

        #endregion Lock handling

        #region Server node handling
        public bool RootLoading
        {
            get { return GetProperty(() => RootLoading); }
            set { SetProperty(() => RootLoading, value); }
        }

        void SystemConnection_RootItemRemoved(object sender, DataEventArgs<SystemItems.BaseItem> e)
        {
            // Events without data or without a connection are ignored; the same holds for
            // RootItemAdded below.
            if (e != null && e.Data != null && e.Data.Connection != null)
            {
                this.RemoveServerConfigItem(e.Data.Connection);
            }
        }

        void SystemConnection_RootItemAdded(object sender, DataEventArgs<SystemItems.BaseItem> e)
        {
            if (e != null && e.Data != null && e.Data.Connection != null)
            {
                this.AddServerConfigItem(e.Data.Connection);
            }
        }

        internal void InitServerConfigItems()
        {
            // CompareExchange moves the flag from 0 to 1 atomically, so only the first caller on
            // any thread proceeds and later calls return at once.
            if (Interlocked.CompareExchange(ref this.m_initialized, 1, 0) != 0)
            {
                //Nur Einmal initialisieren!
                return;
            }

            // Existing cloud connections are added before servers; afterwards the static events
            // keep the tree in step with connections added or removed later.
            foreach (SystemConnection connection in ConnectionManager.GetCloudConnections())
            {
                this.AddServerConfigItem(connection);
            }
            foreach (SystemConnection connection in ConnectionManager.GetServers())
            {
                this.AddServerConfigItem(connection);
            }

            // These are static events, so they keep this model reachable until
            // CleanUpServerConfigItems removes the handlers in Dispose.
            SystemConnection.RootItemAdded += SystemConnection_RootItemAdded;
            SystemConnection.RootItemRemoved += SystemConnection_RootItemRemoved;
        }

        private void CleanUpServerConfigItems()
        {
            SystemConnection.RootItemAdded -= SystemConnection_RootItemAdded;
            SystemConnection.RootItemRemoved -= SystemConnection_RootItemRemoved;
        }

        private void AddServerConfigItem(SystemConnection connection)
        {
            // Called off the dispatcher thread, the work is queued there. If HelperService is null
            // the comparison is false and the node is added on the calling thread; removal below
            // works the same way.
            if (this.HelperService?.ThreadDispatcher.CheckAccess() == false)
            {
                this.HelperService.ThreadDispatcher.BeginInvoke(new Action(() => this.AddServerConfigItemInternal(connection)));
            }
            else
            {
                this.AddServerConfigItemInternal(connection);
            }
        }

        private void AddServerConfigItemInternal(SystemConnection connection)
        {
            // Any other kind of connection gets no node.
            if (connection.IsCloudConnection || connection.IsServerConnection)
            {
                ServerConfigItem configItem = new ServerConfigItem(this, connection);
                this.RootItem.ChildItems.Add(configItem);

                configItem.Update(true);

                // After each addition, the sort index of every server node is recomputed from
                // fresh lists of cloud and server connections.
                var cloudServers = new List<SystemConnection>(ConnectionManager.GetCloudConnections());
                var servers = new List<SystemConnection>(ConnectionManager.GetServers());
                var cloudServerCount = cloudServers.Count;
                var itemIndexOffset = 20;
                foreach (var item in this.RootItem.ChildItems.OfType<ServerConfigItem>())
                {
                    if (item.Connection.IsCloudConnection)
                    {
                        item.UpdateSortIndex(itemIndexOffset + cloudServers.IndexOf(item.Connection));
                    }
                    else if (item.Connection.IsServerConnection)
                    {
                        // Cloud nodes come first after the offset, then servers: with two cloud
                        // connections, the server at list index 1 gets 20 + 2 + 1 = 23.
                        item.UpdateSortIndex(itemIndexOffset + cloudServerCount + servers.IndexOf(item.Connection));
                    }
                }
            }
        }

        private void RemoveServerConfigItem(SystemConnection connection)
        {
            if (this.HelperService?.ThreadDispatcher.CheckAccess() == false)
            {
                this.HelperService.ThreadDispatcher.BeginInvoke(new Action(() => this.RemoveServerConfigItemInternal(connection)));
            }
            else
            {
                this.RemoveServerConfigItemInternal(connection);
            }
        }

        private void RemoveServerConfigItemInternal(SystemConnection connection)
        {
            // Searched from the end; only the first node whose Id matches is removed, then the
            // method returns.
            for (int i = this.RootItem.ChildItems.Count - 1; i >= 0; i--)
            {
                ServerConfigItem item = this.RootItem.ChildItems[i] as ServerConfigItem;
                if (item != null && String.Compare(item.Id, connection.Id) == 0)
                {
                    this.RootItem.ChildItems.Remove(item);
                    return;
                }
            }
        }
        #endregion Server node handling
    }
}
