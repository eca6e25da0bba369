using TorroNix.Collections;
using TorroNix.SystemItems;
using TorroNix.Toolbar;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Toolbar;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using ClientToolbarItems = TorroNix.Toolbar.ClientToolbarItems;
using TorroNix.FieldManagement.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TorroNix.FileView.Models;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Grid;
using MelnoTec.SME.GUI.Progress;
using TorroNix.FileView.Views;

namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// This is the model for <see cref="FieldManagement"/>.
    /// </summary>
    internal class FieldManagementModel : ViewModelBase, IFSModel
    {
        #region Public Types

        /// <summary>
        /// Enumeration of all available field management view modes.
        /// </summary>
        public enum ManagementViewMode
        {
            /// <summary>
            /// Show the default field management view.
            /// </summary>
            FieldManagement,
            /// <summary>
            /// Show the management in selection mode to support to select an existing field only.
            /// </summary>
            SingleSelection,
            /// <summary>
            /// Show the management in selection mode to support to select an existing field or multiple field only.
            /// </summary>
            MultiSelection
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get the title of the window to display.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Gets all toolbar item in the main menu. These items are shown on the upper left of the window.
        /// </summary>
        public ObservableCollection<IToolbarItem> MainToolbarItems { get; private set; }
        /// <summary>
        /// Get the helper service to modify some aspects of the field management window.
        /// </summary>
        public IHelperService HelperService
        {
            get { return GetService<IHelperService>(); }
        }

        /// <summary>
        /// Get the management service to access protected functions from the field management.
        /// </summary>
        public IFieldMgmtService FieldMgmt
        {
            get { return GetService<IFieldMgmtService>(); }
        }

        /// <summary>
        /// Create the configuration model based on the given parent, read-only flag and
        /// the server type being used for the meta data attribute. If another type is
        /// given, <c>null</c> is returned.
        /// </summary>
        /// <param name="parent">The parent window</param>
        /// <param name="readOnly">The read-only flag</param>
        /// <param name="serverType">The server type used for the meta data attribute</param>
        /// <param name="config">The configuration to show (or <c>null</c> to show default values).</param>
        /// <returns>The created configuration model.</returns>
        internal static IConfigModel CreateConfigModel(IParentWindow parent, bool readOnly, string serverType, string config = null)
        {
            switch (serverType)
            {
                case ServerData.TYPE_LINE: return new MetaDataLineConfiguration(parent, readOnly, config);
                case ServerData.TYPE_SELECTION: return new MetaDataSelectionConfiguration(parent, readOnly, config);
                case ServerData.TYPE_MULTISELECTION: return new MetaDataMultiSelectionConfiguration(parent, readOnly, config);
                case ServerData.TYPE_TABLE: return new MetaDataTableConfiguration(parent, readOnly, config);               
                case ServerData.TYPE_YESNO: return new MetaDataYesNoConfiguration(parent, readOnly, config);

                default: return null;
            }
        }

        /// <summary>
        /// Get the parent window to host the field managment window.
        /// </summary>
        public IParentWindow Window { get; private set; }
        /// <summary>
        /// Get the root item in the field management.
        /// </summary>
        public BaseItem RootItem { get; private set; }

        /// <summary>
        /// The currently selected item in the GUI or <c>null</c> if nothng is selected.
        /// </summary>
        public BaseItem SelectedItem
        {
            get { return GetValue<BaseItem>(); }
            set
            {
                // Try to close current entry first if any changes exits
                BaseItem current = SelectedItem;
                // Changing to a different item first gives the user a chance to save or drop
                // pending edits. Reselecting the same item skips this check and keeps the handler
                // attached.
                if (value != current)
                {
                    // If the user cancels the save prompt, the new selection is refused. The tree
                    // is asked to select the previous item again, because the view has already
                    // moved its highlight.
                    if (current != null && !CheckChanges())
                    {
                        FieldMgmt?.TrySelectItem(current.Parent, current.Id);
                        return;
                    }
                    // The handler is detached from the item being left, so later property changes
                    // on it no longer trigger the "undo changes?" prompt.
                    if (current != null)
                        current.PropertyChanged -= Current_PropertyChanged;
                }

                // The edit object and the handler are replaced only when the stored value really
                // changed. A fresh edit object therefore drops any edit state that belonged to the
                // previous item.
                if (SetValue<BaseItem>(value))
                {
                    CurrentEditObject = CreateEditObject(value);

                    if (value != null)
                        value.PropertyChanged += Current_PropertyChanged;

                    // In single selection the checkbox list is not shown, so the tree selection is
                    // the selection. Groups clear it, which leaves CanSelect false until a field
                    // is chosen.
                    if (m_ViewMode == ManagementViewMode.SingleSelection)
                    {
                        SelectedItems.Clear();
                        if (value is FieldItem)
                            SelectedItems.Add(value.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Event when a property of the current selected item changes. Used to react to any
        /// changes scheduled by (Pre-/Post-) event handlers, i.e. item is locked.
        /// </summary>
        private void Current_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // In some situations a property of a item might change, but we are not interested in it.

            if (m_IgnoreChanges)
                return;

            // The prompt appears only for the selected item while it has unsaved edits. Changes
            // raised during our own save, delete or check are suppressed by m_IgnoreChanges.
            if (CurrentEditObject?.HasChanges == true && SelectedItem != null && SelectedItem == sender)
            {
                // Since there seems to be no reliable way to find out, when a property has been changed by
                // an event handler, we must ask the user to decide what happens.
                if (Message.Question(Window, tr._("Der Eintrag wurde geändert. Möchten Sie die Änderungen rückgängig machen?")) == MessageBoxResult.Yes)
                    CurrentEditObject = CreateEditObject(SelectedItem);
            }
        }

        /// <summary>
        /// Get the <see cref="IEditObject"/> of the current selected item. This object used for saving
        /// or reverting any changes.
        /// </summary>
        public IEditObject CurrentEditObject
        {
            get { return GetValue<IEditObject>(); }
            set { SetValue<IEditObject>(value); }
        }

        /// <summary>
        /// Get or set the flag to show the dms management or as field selection mode.
        /// </summary>
        public bool ReadOnly
        {
            get { return GetValue<bool>(); }
            set { SetValue<bool>(value); }
        }

        /// <summary>
        /// Get or set the flag if the management is in selection state.
        /// </summary>
        public bool IsManagement
        {
            get { return GetValue<bool>(); }
            set { SetValue<bool>(value); }
        }
    
        /// <summary>
        /// Get or set, whether checkboxes for selection are shown or not.
        /// </summary>
        public bool ShowCheckBoxes
        {
            get { return GetValue<bool>(); }
            set { SetValue<bool>(value); }
        }
        #endregion


        ///////////////////////////////////////////////////////////////////////////
        // init
        ///////////////////////////////////////////////////////////////////////////

        #region Constructors

        /// <summary>
        /// Create an instance of <see cref="FieldManagementModel"/>.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        /// <param name="connection">The connection to operate on.</param>
        /// <param name="viewMode">The view mode to use</param>
        internal FieldManagementModel(IParentWindow parentWindow, SystemConnection connection, ManagementViewMode viewMode = ManagementViewMode.FieldManagement)
        {
            m_ViewMode = viewMode;
            m_connection = connection;
            Window = parentWindow;
            // The fields' root group is hidden in the tree, so it is retrieved by its id.
            RootItem = connection.GetItem(MelnoTec.DMS.Globals.FieldRootId);
            // Without the change right the whole window is read-only: every add, delete and edit
            // command is disabled. The selection commands still work.
            ReadOnly = !Helper.HasPermission(connection.Configuration, @"RIGHT_METAFIELDS_CHANGE");
            // Checkboxes appear only for multi selection. Single selection follows the tree's
            // selected item instead.
            ShowCheckBoxes = m_ViewMode == ManagementViewMode.MultiSelection;

            if (viewMode == ManagementViewMode.FieldManagement)
            {
                IsManagement = true;
                Title = tr._("Feldverwaltung");
            }
            else
            {
                IsManagement = false;
                Title = tr._("Feldauswahl");
            }

            // This must run after IsManagement is set, because the Close item copies IsManagement
            // into IsVisible when the item is built. Later changes to IsManagement are not
            // reflected.
            InitMenuItems();
        }

        /// <summary>
        /// Initializes any needed menu items for any toolbars.
        /// </summary>
        private void InitMenuItems()
        {
            MainToolbarItems = new ObservableCollection<IToolbarItem>();
            MainToolbarItems.Add(new BaseToolbarItem
            {
                Name = tr._("Neues Feld..."),
                IconName = ClientToolbarItems.INSERT,
                Mode = MelnoTec.Common.WPF.Toolbar.DisplayMode.ImageAndText,
                Command = new DelegateCommand(AddField, CanAddField)
            });
            MainToolbarItems.Add(new BaseToolbarItem
            {
                Name = tr._("Neue Feldgruppe..."),
                IconName = ClientToolbarItems.NEW_FOLDER,
                Mode = MelnoTec.Common.WPF.Toolbar.DisplayMode.ImageAndText,
                Command = new DelegateCommand(AddGroup, CanAddGroup)
            });
            MainToolbarItems.Add(new BaseToolbarItem
            {
                Name = tr._("Löschen..."),
                IconName = ClientToolbarItems.DELETE,
                Mode = MelnoTec.Common.WPF.Toolbar.DisplayMode.ImageAndText,
                Command = new DelegateCommand(Delete, CanDelete)
            });
            MainToolbarItems.Add(new BaseToolbarItem { IsSeparator = true });
            MainToolbarItems.Add(new BaseToolbarItem
            {
                Name = tr._("Speichern"),
                IconName = ClientToolbarItems.SAVE,
                Mode = MelnoTec.Common.WPF.Toolbar.DisplayMode.ImageAndText,
                Command = new DelegateCommand(Save, CanSave)
            });
            MainToolbarItems.Add(new BaseToolbarItem
            {
                Name = tr._("Rückgängig"),
                IconName = ClientToolbarItems.UNDO,
                Mode = MelnoTec.Common.WPF.Toolbar.DisplayMode.ImageAndText,
                Command = new DelegateCommand(Revert, CanRevert)
            });
            MainToolbarItems.Add(
                new BaseToolbarItem
                {
                    Name = tr._("Schließen"),
                    IconName = ClientToolbarItems.CLOSE,
                    Mode = MelnoTec.Common.WPF.Toolbar.DisplayMode.ImageAndText,
                    IsVisible = IsManagement,
                    AlignRight = true,
                    Command = new DelegateCommand(Close, CanClose)
                }
            );
        }

        #endregion

        #region Commands

        /// <summary>
        /// Add a new field to the managment.
        /// </summary>
        private void AddField()
        {
            BaseItem current = SelectedItem;
            if (current == null) return;
            // A new field is always created inside a group. When a field is selected, its parent
            // group is used as the target.
            if (current is FieldItem) // move to the field's group
                current = current.Parent;

            AddNewField window = new AddNewField();
            var model = new AddNewFieldModel(new WpfParentWindow(window), m_connection);
            window.DataContext = model;
            Window.HostDialog(window);

            // The field is created only when the dialog reports a confirmed result. Cancelling the
            // dialog does nothing.
            if (model.Result)
            {
                string field = null;
                try
                {
                    field = ProgressWrapper.RunJob(Window, tr._("Starte Verwaltung..."), (pw) =>
                    {
                        return m_connection.CreateField(current, model.Field);
                    },
                    ProgressWindow.Options.IsCancelAllowed)?.ToString();
                }
                catch (Exception ex)
                {
                    // When the session is lost, no error box is shown, because the SessionLost
                    // handler force-closes the window.
                    if (ex is DMSSessionLostException || (ex is ContainerException && ex.InnerException is DMSSessionLostException))
                        return;

                    Message.Error(Window, 50, ex, null,
                        tr._("Feld '{0}' konnte nicht erzeugt werden:\n{1}", model.Field.Name, ex.Unwrap().Message));
                }

                // This stays null or empty when the creation failed or the job returned nothing,
                // so no selection is attempted.
                if (!string.IsNullOrEmpty(field))
                {
                    // Try to select in management - let's hope, that the new item is visible there.
                    FieldMgmt?.TrySelectItem(current, field);
                }
            }
        }
        /// <summary>
        /// Check if the add field command may be executed or not.
        /// </summary>
        /// <returns><c>true</c> if the command may be executed, <c>false</c> if not.</returns>
        private bool CanAddField()
        {
            return !ReadOnly && SelectedItem != null;
        }

        /// <summary>
        /// Add a new field group to the managment.
        /// </summary>
        private void AddGroup()
        {
            BaseItem current = null;
            // Unlike AddField, an empty selection falls back to the root item, so a top-level
            // group can be created even when nothing is selected.
            if (SelectedItem == null)
                current = RootItem;
            else
                current = SelectedItem;
            if (current == null) return;
            if (current is FieldItem)
                current = current.Parent;  // move to the field's group

            AddNewFieldGroup window = new AddNewFieldGroup();
            var model = new AddNewFieldGroupModel(new WpfParentWindow(window));
            window.DataContext = model;
            Window.HostDialog(window);

            if (model.Result)
            {
                string group = null;
                try
                {
                    group = ProgressWrapper.RunJob(Window, tr._("Starte Verwaltung..."), (pw) =>
                    {
                        return m_connection.CreateFieldGroup(current, model.GroupName);
                    },
                    ProgressWindow.Options.IsCancelAllowed)?.ToString();
                }
                catch (Exception ex)
                {
                    if (ex is DMSSessionLostException || (ex is ContainerException && ex.InnerException is DMSSessionLostException))
                        return;

                    Message.Error(Window, 50, ex, null,
                        tr._("Feldgruppe '{0}' konnte nicht erzeugt werden:\n{1}", model.GroupName, ex.Unwrap().Message));
                }

                if (!string.IsNullOrEmpty(group))
                {
                    // Try to select in management - let's hope, that the new group is visible there.
                    FieldMgmt?.TrySelectItem(current, group);
                }
            }
        }
        /// <summary>
        /// Check if the add group command may be executed or not.
        /// </summary>
        /// <returns><c>true</c> if the command may be executed, <c>false</c> if not.</returns>
        private bool CanAddGroup()
        {
            return !ReadOnly;
        }

        /// <summary>
        /// Delete the currently selected item. Only group items without any child items may be
        /// deleted.
        /// </summary>
        private void Delete()
        {
            if (SelectedItem == null) return;
            // The delete step reverts and removes the selected item, which raises property and
            // node-removal events. Those events must not trigger the change prompts, so they are
            // suppressed until the finally block.
            m_IgnoreChanges = true;
            try
            {
                BaseItem parent = SelectedItem.Parent;
                BaseItem current = SelectedItem;
                if (current is FieldItem field)
                {
                    // Read-only fields are rejected here as well as in CanDelete, because Delete
                    // can be called without going through the command's check.
                    if (field.ReadOnly) return;
                    Action<IParentWindow, FieldItem> delete = (pw, i) =>
                    {
                        // Every check and removal happens while the entry lock is held. Clear() is
                        // called only after a successful removal; an early return or an exception
                        // leaves the lock to be disposed normally.
                        using (EntryLock l = i.Connection.AcquireLock(i.Id))
                        {
                            FolderInfo[] folders = i.Connection.FoldersWithField(i.Id);
                            // With more than one folder, a generic warning is shown. With exactly
                            // one folder, the warning names it. With none, the field is deleted
                            // without asking.
                            if (folders.Length > 1)
                            {
                                // Field exists in more than one folder - warn user
                                if (Message.Question(pw,
                                    tr._("Dieses Feld ist in mehreren Akten enthalten. " +
                                    "Wenn das Feld gelöscht wird, werden alle Felder mit diesem Namen und evtl. Inhalt " +
                                    "aus den entsprechenden Akten entfernt.\nWirklich löschen?")) != MessageBoxResult.Yes)
                                    return;
                            }
                            else if (folders.Length == 1)
                            {
                                // Field exists in one folder - warn user
                                if (Message.Question(pw,
                                    tr._("Dieses Feld ist in der Akte '{0}' enthalten.\nWirklich löschen?", folders[0].Name)) != MessageBoxResult.Yes)
                                    return;
                            }

                            // Pending edits are dropped before removal, so the edit object does
                            // not keep unsaved state for an item that no longer exists.
                            CurrentEditObject.RevertChanges();
                            i.Connection.RemoveField(i);
                            l.Clear();
                        }
                    };

                    try
                    {
                        ProgressWrapper.RunJob(Window, tr._("Lösche Feld..."), (pw) =>
                        {
                            delete(pw, field);
                        },
                        ProgressWindow.Options.IsCancelAllowed);
                    }
                    catch (Exception ex)
                    {
                        if (ex is DMSSessionLostException || (ex is ContainerException && ex.InnerException is DMSSessionLostException))
                            return;

                        Message.Error(Window, 50, ex, null,
                            tr._("Feld konnte nicht gelöscht werden:\n{0}", ex.Unwrap().Message));
                        // After a failed deletion, no reselection happens and the current
                        // selection is kept.
                        parent = null;
                    }
                }
                else if (SelectedItem is FieldGroupItem group)
                {
                    // Only empty groups can be deleted: no child items and no containers. This
                    // repeats CanDelete for direct calls.
                    if (group.NumChildren != 0 || group.NumContainers != 0)
                        return;

                    Action<FieldGroupItem> delete = (i) =>
                    {
                        CurrentEditObject.RevertChanges();
                        using (EntryLock l = i.Connection.AcquireLock(i.Id))
                        {
                            i.Connection.RemoveFieldGroup(i);
                            l.Clear();
                        }
                    };

                    try
                    {
                        ProgressWrapper.RunJob(Window, tr._("Lösche Feldgruppe..."), (pw) =>
                        {
                            delete(group);
                        },
                        ProgressWindow.Options.IsCancelAllowed);
                    }
                    catch (Exception ex)
                    {
                        if (ex is DMSSessionLostException || (ex is ContainerException && ex.InnerException is DMSSessionLostException))
                            return;

                        Message.Error(Window, 51, ex, null,
                            tr._("Feldgruppe konnte nicht gelöscht werden:\n{0}", ex.Unwrap().Message));
                        parent = null;
                    }
                }
                // After a successful deletion the parent group is selected, which also replaces
                // the edit object of the removed item.
                if (parent != null)
                {
                    // Try to select in management - let's hope, that the item is visible there.
                    FieldMgmt?.TrySelectItem(parent.Parent, parent.Id);
                }
            }
            finally
            {
                m_IgnoreChanges = false;
            }
        }
        /// <summary>
        /// Check if the delete command may be executed or not.
        /// </summary>
        /// <returns><c>true</c> if the command may be executed, <c>false</c> if not.</returns>
        private bool CanDelete()
        {
            if (ReadOnly)
                return false;

            FieldItem field = SelectedItem as FieldItem;
            if (field != null)
            {
                // A field can be deleted when it is unlocked or locked by this session, and its
                // server config is explicitly not read-only. If the config is unknown (null),
                // deletion is not allowed.
                return (!field.Locked || field.OwnLock) && field.Field?.ServerField?.ConfigReadOnly == false;
            }

            FieldGroupItem group = SelectedItem as FieldGroupItem;
            // A group needs no children and no containers, and must be unlocked or locked by this
            // session. Any other selection, including null, disables deletion.
            return group != null && (group.NumChildren == 0 && group.NumContainers == 0) && (!group.Locked || group.OwnLock);
        }

        /// <summary>
        /// Save any changes for the current selected item.
        /// </summary>
        private void Save()
        {
            try
            {
                m_IgnoreChanges = true;
                // All properties are refreshed only after a successful save. Saving raises item
                // changes that must not trigger the undo prompt.
                if (CurrentEditObject != null && CurrentEditObject.SaveChanges())
                    RaisePropertiesChanged();
            }
            finally
            {
                m_IgnoreChanges = false;
            }
        }
        /// <summary>
        /// Check if the save command may be executed or not.
        /// </summary>
        /// <returns><c>true</c> if the command may be executed, <c>false</c> if not.</returns>
        private bool CanSave()
        {
            // Saving requires both pending changes and valid data. An invalid edit can only be
            // reverted or discarded.
            return CurrentEditObject?.HasChanges == true && CurrentEditObject?.IsValid == true;
        }

        /// <summary>
        /// Revert any changes done for the current selected item.
        /// </summary>
        private void Revert()
        {
            if (CurrentEditObject != null)
                CurrentEditObject.RevertChanges();
            // Properties are refreshed even when there is no edit object, so the bound views match
            // again after the revert.
            RaisePropertiesChanged();
        }
        /// <summary>
        /// Check if the revert command may be executed or not.
        /// </summary>
        /// <returns><c>true</c> if the command may be executed, <c>false</c> if not.</returns>
        private bool CanRevert()
        {
            return CurrentEditObject?.HasChanges == true;
        }

        /// <summary>
        /// Close the window.
        /// </summary>
        private void Close()
        {
            CloseWindow();
        }
        /// <summary>
        /// Check if the close command may be executed or not.
        /// </summary>
        /// <returns><c>true</c> if the command may be executed, <c>false</c> if not.</returns>
        private bool CanClose()
        {
            return true;
        }


        /// <summary>
        /// Check if any changes have been done. If yes, request the user to save the data, to
        /// cancel any changes of to cancel this check.
        /// </summary>
        /// <returns><c>true</c> if no changes or any changes in the current selected item have been
        /// saved or the user has decided not to save any changes, <c>false</c> if the user has
        /// canceled this operation.</returns>
        private bool CheckChanges()
        {
            // Some helper to simplify error handling.
            bool save = false;
            bool result = true;
            // Without pending changes, the result stays true and the caller may continue.
            if (CurrentEditObject?.HasChanges == true)
            {
                // Valid changes give the choice yes (save), no (discard, continue) or cancel
                // (stop). Invalid changes can only be discarded with OK, or the caller is stopped.
                if (CurrentEditObject.IsValid)
                {
                    MessageBoxResult r = Message.QuestionCancel(Window, MessageBoxImage.Question, tr._("Sollen die Änderungen gespeichert werden?"));
                    if (r == MessageBoxResult.Yes)
                        save = true;
                    else if (r == MessageBoxResult.Cancel)
                        result = false;
                }
                else
                {
                    save = false;
                    result = Message.OkCancel(Window, tr._("Änderungen sind nicht gültig. Sollen die Änderungen verworfen werden?")) == MessageBoxResult.OK;
                }
            }
            if (save)
            {
                m_IgnoreChanges = true;
                try
                {
                    // A failed save returns its own result. An exception is shown and counts as a
                    // cancel, so the selection or the window stays as it is.
                    result = CurrentEditObject.SaveChanges();
                }
                catch (Exception ex)
                {
                    Message.ErrorBox(Window, ex.Unwrap().Message);
                    return false;
                }
                finally
                {
                    m_IgnoreChanges = false;
                }
            }

            return result;
        }

        #endregion


        /// <summary>
        /// An AsyncVirtualSourceModel implementation to access all child items from the DMS.
        /// </summary>
        /// <param name="parent">The parent item or <c>null</c> to get all child items of the root model.</param>
        /// <returns>The task for the async operation.</returns>
        public async Task<IBaseItemCollection> GetChildren(BaseItem parent)
        {
            // A null parent means the tree is asking for its top level, which is served by the
            // root item.
            if (parent == null || RootItem == parent)
                return await RootItem.GetChildItems(ViewMode.TreeViewStructure);
            else if (parent.HasChildren(ViewMode.TreeViewStructure))
                return await parent.GetChildItems(ViewMode.TreeViewStructure);

            return BaseItem.EmptyList;
        }

        /// <summary>
        /// Check if the given item has children or not.
        /// </summary>
        /// <param name="item">The item to check or <c>null</c> to check the root items.</param>
        /// <returns><c>true</c> if the item has children, <c>false</c> otherwise.</returns>
        public bool HasChildren(BaseItem item)
        {
            // Unlike GetChildren, a null item counts as having no children.
            return item != null && item.HasChildren(ViewMode.TreeViewStructure);
        }

        /// <summary>
        /// Check if the given item is visible as child of the given parent or not.
        /// </summary>
        /// <param name="parent">The parent item</param>
        /// <param name="item">The child item to check.</param>
        /// <returns><c>true</c> if the item is visible as child of the given parent, <c>false</c> otherwise.</returns>
        public bool IsItemVisible(BaseItem parent, BaseItem item)
        {
            if (parent == null || parent == RootItem)
                return RootItem.VisibleChild(ViewMode.TreeViewStructure, item);

            return parent.VisibleChild(ViewMode.TreeViewStructure, item);
        }

        /// <summary>
        /// Flag if the parent tree has key focus, to handle the escape key accordingly.
        /// </summary>
        public bool IsKeyFocussed
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }


        #region Edit Object Support

        /// <summary>
        /// Create the edit object to perform all actions like save or revert for the given
        /// item using <see cref="IEditObject"/>.
        /// </summary>
        /// <param name="item">The item for which the edit object is required.</param>
        /// <returns>The edit object.</returns>
        private IEditObject CreateEditObject(BaseItem item)
        {
            if (item is FieldGroupItem groupItem) return new FieldGroupEditModel(Window, groupItem);
            if (item is FieldItem fieldItem) return new FieldEditModel(Window, fieldItem);
            return null;
        }

        #endregion


        #region Selection for external use

        private SystemConnection m_connection;
        // Flags some event changes to be ignored
        private bool m_IgnoreChanges = false;

        /// <summary>
        /// Selected items (field Ids) in the management tree in the multiple selection view mode. 
        /// </summary>
        public IList<string> SelectedItems
        {
            get; private set;
        } = new ObservableCollection<string>();

        private ManagementViewMode m_ViewMode;

        /// <summary>
        /// Contains all blocked items as list for special list handling from external usage
        /// </summary>
        public string[] BlockedForSelection { get; set; }

        /// <summary>
        /// Flag indicating whether the user has confirmed the selection.
        /// </summary>
        public bool SelectedResult { get; set; }

        /// <summary>
        /// Select (finished) if in selection mode.
        /// </summary>
        [Command]
        public void Select()
        {
            SelectedResult = true;
            // CloseWindow may still refuse to close if the user cancels the pending-changes
            // prompt. SelectedResult is already true by then.
            CloseWindow();
        }
        /// <summary>
        /// Check if the select command may be executed or not.
        /// </summary>
        /// <returns><c>true</c> if the command may be executed, <c>false</c> if not.</returns>
        public bool CanSelect()
        {
            // Selection is not available in the field management itself
            if (IsManagement)
                return false;

            switch (m_ViewMode)
            {
                case ManagementViewMode.SingleSelection:

                    // Empty selections might be invalid (no initial selection with single select mode!)
                    return SelectedItems.Count == 1 && !IsBlockedForSelection(SelectedItems.First());
                case ManagementViewMode.MultiSelection:
                    // Multi selection does not check the blocked list here.
                    return SelectedItems.Count > 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Cancel the selection in selection mode.
        /// </summary>
        [Command]
        public void Cancel()
        {
            SelectedResult = false;
            CloseWindow();
        }
        /// <summary>
        /// Check if the cancel command may be executed or not.
        /// </summary>
        /// <returns><c>true</c> if the command may be executed, <c>false</c> if not.</returns>
        public bool CanCancel()
        {
            return !IsManagement;
        }

        /// <summary>
        /// Closes the window. Since escape is handled by tree view in here, we need command
        /// binding.
        /// </summary>
        [Command]
        public void CloseOnEsc()
        {
            CloseWindow();
        }

        /// <summary>
        /// Check if the given item is blocked for selection or not. The
        /// <see cref="BlockedForSelection"/> property must be set before calling this
        /// method.
        /// </summary>
        /// <param name="id">The item to check.</param>
        /// <returns><c>true</c> if the item is blocked, <c>false</c> otherwise.</returns>
        internal bool IsBlockedForSelection(string id)
        {
            // Empty or whitespace ids are never blocked. A null BlockedForSelection blocks
            // nothing.
            if (!string.IsNullOrWhiteSpace(id))
            {
                return BlockedForSelection?.Contains(id) == true;
            }
            return false;
        }

        /// <summary>
        /// Set the given item with its id to the selection list.
        /// </summary>
        /// <param name="id">The item to select/deselect.</param>
        /// <param name="asSelected"><c>true</c> if it must be selected, <c>false</c> to deselect it.</param>
        internal void SetSelection(string id, bool asSelected)
        {
            // The contains checks keep SelectedItems free of duplicates and make repeated calls
            // harmless.
            if (asSelected && !SelectedItems.Contains(id))
            {
                SelectedItems.Add(id);
            }
            else if (!asSelected && SelectedItems.Contains(id))
            {
                SelectedItems.Remove(id);
            }
        }

        /// <summary>
        /// Called when a node is removed from the management tree. If the removed node is the
        /// currently selected item with pending changes, the changes are dropped and the user
        /// is informed.
        /// </summary>
        /// <param name="args">The event arguments of the removed node.</param>
        [Command]
        public void RemovingItem(TreeListNodeEventArgs args)
        {
            // An edit object without pending changes is simply left in place. Only the selected
            // node with unsaved edits is handled.
            if (CurrentEditObject?.HasChanges == true)
            {
                if (args.Node is FSNode node)
                    if (!m_IgnoreChanges && SelectedItem != null && node.Item == SelectedItem)
                    {
                        // The edits are dropped without saving, because the entry is gone on the
                        // server.
                        CurrentEditObject = null;
                        Message.ErrorBox(Window, tr._("Die gewählte Zeile wurde von einem anderen Benutzer gelöscht (z.B. im Archiv)."));
                    }
            }
        } // Removing Item

        /// <summary>
        /// Event to be called by the connection: The session (connection) has been lost while
        /// some child domain tried to obtain infos from the database.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void m_connection_SessionLost(object sender, SessionLostEventArgs e)
        {
            // A forced close skips the pending-changes prompt, since nothing can be saved without
            // a session.
            CloseWindow(true);
        }

        #endregion


        // Only management options
        internal void AddListeners()
        {
            // Subscribe to connection events
            m_connection.SessionLost += m_connection_SessionLost;
        }

        // Only management options
        internal void RemoveListeners()
        {
            // Unsubscribe from connection events
            m_connection.SessionLost -= m_connection_SessionLost;
        }

        /// <summary>
        /// Close the window if possible to do.
        /// </summary>
        /// <param name="forced"><c>true</c> to force close, <c>false</c> to double-check changes.</param>
        private void CloseWindow(bool forced = false)
        {
            // Send window close event to parent model
            if (!forced && !CheckChanges())
                return;

            // The handler is detached so the closed model is no longer reachable from the item,
            // and no prompt appears after closing.
            if (SelectedItem != null)
                SelectedItem.PropertyChanged -= Current_PropertyChanged;

            HelperService?.CloseWindow();
        }
    }
}
