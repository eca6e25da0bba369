/*
 * Backs an edit field whose value is a list of ERP entities referenced through a view, and feeds a
 * grid, an optional tag editor and a toolbar with context menu. Update is the central routine: it
 * gathers this field's value models from the parent list, decides read-only state and whether rows
 * come from a local item list or a lazily created server data source, and rebuilds every action
 * command. It runs from the constructor, Reload and Revert, and must run before DataSource,
 * ViewActions or the actions are read. ViewChanged notifications for the same view reference
 * refresh the local list or the server data source. Selecting, deleting, scanning and exporting
 * hand off to dialogs, the entity lock dictionary, entity containers and the value model, and
 * editing actions finish through OnValueChanged.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scan_Import;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Editable only when the parent supplies exactly one valid value model for this field; with
    /// zero or several values (a multi-entry edit) it stays read only and shows no actions.
    /// </summary>
    internal class EntityExtReferencePropertyModel : EntityReferencePropertyModelBase, IExtReferenceValueModel, DataExport.IExportModel
    {
        #region fields

        /// <summary>
        /// Background RefreshLocalData started by Update in local mode; GetReferencedObjects waits
        /// for it without limit and IsSet waits up to one second.
        /// </summary>
        private Task m_updateTask;
        /// <summary>
        /// Server-mode data source, built on first read of DataSource and dropped by Update so the
        /// next read queries again; ReloadDataSource does nothing while it is null.
        /// </summary>
        private DevExpress.Xpf.Core.DataSources.ListSourceDataSourceBase m_dataSource;
        /// <summary>
        /// Registration for server notifications on the current view reference; Update disposes it
        /// before registering again, and Dispose releases it.
        /// </summary>
        private EntryLock m_viewChangeLock;
        /// <summary>
        /// Fallback returned by ChangesContainer whenever there is not exactly one value, so
        /// callers never get null; it must exist before the first Update, which clears
        /// ChangesContainer.ItemList first.
        /// </summary>
        private EntityChangesContainer m_dummyChangesContainer;

        /// <summary>
        /// Starts true so the field stays read only until Update has found exactly one valid value.
        /// </summary>
        private bool m_alwaysReadOnly = true;
        /// <summary>
        /// Starts empty rather than null so Length, Any and All checks work before Update has run.
        /// </summary>
        private EntityExtReferenceValueModel[] m_values = Array.Empty<EntityExtReferenceValueModel>();
        /// <summary>
        /// User-defined filters keyed by action name; cleared by every Update so filters from an
        /// earlier view are not reused.
        /// </summary>
        private ConcurrentDictionary<string, string> m_actionFilters = new ConcurrentDictionary<string, string>();

        #endregion

        /// <summary>
        /// Order matters: the notification handler and modes are set up, the grid gets an empty
        /// selection list, and only then does Update read all of them.
        /// </summary>
        public EntityExtReferencePropertyModel(EntityPropertyList parent, ERPDialogField field)
            : base(parent, field)
        {
            // Created before Update, because Update's first step reads ChangesContainer while
            // m_values is still empty and so gets this container.
            m_dummyChangesContainer = new EntityChangesContainer(null);

            // Detached again in Dispose; the handler itself ignores calls after disposal.
            EntityPropertyList.AddHandler<ERPConnection, NotificationEventArgs>(Parent.Addon.ERPConnection, nameof(ERPConnection.Notifications), ERPConnectionNotification);

            // Tag mode needs Tag set to true and a non-blank TagTable; inline mode needs Inline
            // set to true, no DirectEdit and no tag mode, so tag mode wins. Example: Tag=true with
            // a blank TagTable leaves tag mode off, and Inline=true can then still apply.
            TagTable = field.Config.GetStringValue("TagTable");
            UseTagMode = field.Config.GetBoolValue("Tag") == true && !string.IsNullOrWhiteSpace(TagTable);
            UseInlineMode = field.Config.GetBoolValue("Inline") == true && !field.ViewInfo.DirectEdit && !UseTagMode;

            // An empty list so the SelectedItems and SelectedItemIds getters have something to
            // iterate before the grid has made any selection.
            GridModel.SelectedItems = new List<object>();

            Update();
        }

        public override void MultiSetSelected()
        {
           
        }

        #region properties

        /// <summary>
        /// Created lazily by the tag-list step in Update; Dispose disposes it and sets it to null.
        /// </summary>
        public EntityExtReferenceTagModel TagModel
        {
            get { return GetValue<EntityExtReferenceTagModel>(); }
            private set { SetValue(value); }
        }

        public bool UseTagMode
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        internal string TagTable { get; }

        /// <summary>
        /// Three-state answer for the tag editor: false when read only or without values, null as
        /// soon as a value reports null, and true at the first value that reports true. Values are
        /// checked in order, so [true, null] gives true while [false, null] gives null. Update
        /// passes a null result on to TagModel.UpdateTagList and a known result directly to the tag
        /// model.
        /// </summary>
        internal bool? AdditionalTagsAvailable
        {
            get
            {
                if (!m_alwaysReadOnly && (m_values?.Any()) == true)
                {
                    foreach (EntityExtReferenceValueModel value in m_values)
                    {
                        var val = value.AdditionalTagsAvailable;

                        if (val == null)
                        {
                            return null;
                        }

                        val = value.AdditionalTagsAvailable;

                        if (val != null && val.Value == true)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The filter is offered only when the field's view configuration carries a non-empty
        /// filter text.
        /// </summary>
        public override bool ShowFilter
        {
            get { return !string.IsNullOrEmpty(Field.ViewInfo.Configuration.Filter); }
        }

        /// <summary>
        /// Reacts only when some notification has a "ViewRef" equal to the current
        /// ViewActions.ViewRef as a string and is of type ViewChanged; anything else, or any call
        /// after disposal, is ignored. Local mode refreshes the item list and then updates the tag
        /// mediator in a continuation, and server mode reloads the grid's data source. Both keep
        /// the current selection and update the tag mediator only in tag mode.
        /// </summary>
        private void ERPConnectionNotification(object sender, NotificationEventArgs e)
        {
            if (IsDisposed)
                return;

            // ViewActions is checked for null first, because the predicate reads
            // ViewActions.ViewRef.
            if (ViewActions != null && e.Notifications.Any(n =>
            {
                if (n.Values.ContainsKey("ViewRef"))
                {
                    return n.Values["ViewRef"] == ViewActions.ViewRef.ToString() && n.Type == NotificationType.ViewChanged;
                }
                return false;
            }))
            {
                if (IsLocalMode)
                {
                    RefreshLocalData(null).ContinueWith(a =>
                    {
                        if (UseTagMode)
                        {
                            TagModel.UpdateMediator();
                        }
                    });
                }
                else
                {
                    // The reload and tag update are queued on the grid's dispatcher rather than
                    // run inside the notification call.
                    GridModel.Dispatcher.BeginInvoke(() =>
                    {
                        ReloadDataSource(null);

                        if (UseTagMode)
                        {
                            TagModel.UpdateMediator();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The base class is disposed first; then the handler is detached, the tag model and the
        /// view notification registration are released, and the cached data source is dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                EntityPropertyList.RemoveHandler<ERPConnection, NotificationEventArgs>(Parent.Addon.ERPConnection, nameof(ERPConnection.Notifications), ERPConnectionNotification);

                // Any exception from disposing the tag model is swallowed so the remaining cleanup
                // still runs.
                try
                {
                    TagModel?.Dispose();
                }
                catch { }
                TagModel = null;

                m_viewChangeLock?.Dispose();
                m_viewChangeLock = null;

                m_dataSource = null;
            }
        }

        /// <summary>
        /// With exactly one value its own container is used; with none or several (for example
        /// three entries edited at once) the fallback container is returned.
        /// </summary>
        public override EntityChangesContainer ChangesContainer
        {
            get
            {
                if (m_values.Length == 1)
                {
                    return m_values[0].ChangesContainer;
                }

                return m_dummyChangesContainer;
            }
        }

        public override void Reload()
        {
            Update();
        }

        /// <summary>
        /// Always reports success with an empty message.
        /// </summary>
        public override bool Validate(out string message)
        {
            message = string.Empty;

            return true;
        }

        /// <summary>
        /// Only acts in server mode once a data source exists. With toSelect null the currently
        /// selected ids are passed back to the grid and the update flag stays false; a non-null
        /// array replaces the selection, so DoDelete's empty array clears it. Failures are logged,
        /// not thrown.
        /// </summary>
        public override void ReloadDataSource(object[] toSelect)
        {
            try
            {
                if (m_dataSource != null)
                {
                    object[] selection = toSelect ?? SelectedItemIds.Cast<object>().ToArray();
                    bool updateSelection = toSelect != null;
                    GridModel.ReloadDataSource(m_dataSource, updateSelection, selection);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Always false for this field type.
        /// </summary>
        public override bool CanHaveMultipleValues
        {
            get { return false; }
        }

        /// <summary>
        /// Always allows the multi-set state to change.
        /// </summary>
        protected override bool CanChangeMultiSet(bool? value)
        {
            return true;
        }

        #endregion

        #region Methods (private)

        /// <summary>
        /// Rebuilds everything from the parent's current values: the value list, read-only and
        /// visibility state, local or server mode, the notification registration, the tag model,
        /// scan availability, toolbar actions and context menu, and finally tells the grid its data
        /// source changed.
        /// </summary>
        private void Update()
        {
            // Clears the item list of the container chosen by the previous value list, which is
            // either that single value's container or the fallback, before m_values is replaced.
            ChangesContainer.ItemList.Clear();

            // Takes this field's entry from every parent value; entries that are not
            // EntityExtReferenceValueModel are dropped by OfType.
            m_values = Parent.Values.Select(c =>
            {
                return c.Values[Field.FieldName];
            }).OfType<EntityExtReferenceValueModel>().ToArray();

            EntityExtReferenceValueModel referenceValue = m_values.FirstOrDefault();

            // Example: two entries selected gives Length 2, so the field is read only and
            // HasEqualValues is false; a single value whose IsValid is false is read only too.
            m_alwaysReadOnly = m_values.Length != 1 || m_values[0].IsValid == false;

            HasEqualValues = !m_alwaysReadOnly;

            // MultiSet becomes null (undetermined) when any value has pending changes and false
            // otherwise.
            MultiSet = m_values.Any(a => a.HasChanges) ? null : (bool?)false;
            // All returns true on an empty sequence, so with no values the field counts as visible
            // on the server.
            IsVisibleServer = m_values.All(a => a.IsVisible);

            EditStateServer = GetServerEditState(m_values);

            m_actionFilters.Clear();

            // Actions
            List<ActionToolbarItemModel> action_list = new List<ActionToolbarItemModel>();
            // Read-only branch: a local list, no notification registration, no scanning and an
            // empty action set, so action_list stays empty.
            if (m_alwaysReadOnly)
            {
                IsLocalMode = true;
                m_viewChangeLock?.Dispose();
                m_viewChangeLock = null;

                ScanAvailable = false;
                SetViewActions(new ERPViewActions());
            }
            else
            {
                // Editable branch: there is exactly one valid value, so referenceValue is not null
                // here.
                SetViewActions(referenceValue.ViewActions);
                m_viewChangeLock?.Dispose();
                // The old registration is disposed first so only one registration for this field
                // is held at a time.
                m_viewChangeLock = Parent.Addon.ERPConnection.RequestViewNotifications(referenceValue.ViewActions.ViewRef);

                // DirectEdit lets the grid work against the server view; otherwise rows are kept
                // in the local item list.
                if (Field.ViewInfo.DirectEdit)
                {
                    IsLocalMode = false;
                }
                else
                {
                    IsLocalMode = true;
                }

                // Creates the tag model once, initialises it, and passes on the known
                // AdditionalTagsAvailable value or asks the model to work it out when it is null.
                Action updateTagList = () =>
                {
                    if (TagModel == null)
                    {
                        TagModel = new EntityExtReferenceTagModel(this, TagTable);
                    }

                    TagModel.Init();

                    if (AdditionalTagsAvailable == null)
                    {
                        TagModel.UpdateTagList();
                    }
                    else
                    {
                        TagModel.AdditionalTagsAvailable = AdditionalTagsAvailable.Value;
                    }
                };

                if (IsLocalMode)
                {
                    // The refresh runs on the thread pool and the task is kept so IsSet and
                    // GetReferencedObjects can wait for it; in tag mode the tag list is built only
                    // after it finishes.
                    m_updateTask = Task.Run<bool>(async () =>
                    {
                        return await RefreshLocalData(null);
                    });

                    if (UseTagMode)
                    {
                        m_updateTask.ContinueWith(a => updateTagList());
                    }
                }
                else
                {
                    // The cached data source is dropped and a change is raised so bindings read
                    // DataSource again, which builds a fresh source for the current view.
                    if(m_dataSource != null)
                    {
                        m_dataSource = null;
                        RaisePropertyChanged(nameof(DataSource));
                    }
                    
                    // In server mode there is no refresh to wait for, so the tag list is built at
                    // once.
                    if(UseTagMode)
                        updateTagList();
                }

                // Runs after SetViewActions because it reads the new ViewActions' scan profiles.
                UpdateScanAvailable();

                GridModel.ContextMenu.Clear();

                // The default edit action is dropped when it is hidden from the toolbar or has a
                // DialogAction; a null result later adds a generic edit button.
                ERPViewAction defaultAction = referenceValue.ViewActions.GetDefaultEditAction(Parent.Addon);

                if (defaultAction?.ShowInToolbar == false || !string.IsNullOrEmpty(defaultAction?.DialogAction))
                    defaultAction = null;

                // Editing actions need a writable model or DirectEdit; selection actions further
                // down are added either way.
                var toolbarEnabled = !Parent.Model.IsReadOnly || Field.ViewInfo.DirectEdit;

                foreach (ERPViewAction ac in ViewActions.ViewActions)
                {
                    // True for Entity, CreateEntity and CopyEntity; it is passed to
                    // DoEditDialogAsync as the isCreate flag.
                    bool defaultActionType = ac.ActionType == ERPActionType.Entity || ac.ActionType == ERPActionType.CreateEntity || ac.ActionType == ERPActionType.CopyEntity;

                    // Selection and TopicSelection are added even when the toolbar is disabled,
                    // always with isCreate false.
                    if (ac.ActionType == ERPActionType.Selection || ac.ActionType == ERPActionType.TopicSelection)
                    {
                        action_list.Add(new ActionToolbarItemModel(ac)
                        {
                            Command = new DelegateCommand<object>((o) => { DoEditDialogAsync(ac, false, o); }, (o) => CanEditDialog(ac))
                        });
                    }
                    else if (toolbarEnabled)
                    {
                        if (defaultActionType)
                        {
                            action_list.Add(new ActionToolbarItemModel(ac)
                            {
                                Command = new DelegateCommand<object>((o) => { DoEditDialogAsync(ac, defaultActionType, o); }, (o) => CanEditDialog(ac))
                            });

                            // The generic edit button is added once, right after the last Entity,
                            // CreateEntity or CopyEntity action, and only when no usable default
                            // edit action exists and DirectEdit is off. Example: actions
                            // [CreateEntity, Entity, Export] place it after Entity. Its command
                            // resolves GetDefaultAction each time it is executed or queried.
                            if (defaultAction == null && ac == ViewActions.ViewActions.Last(a => a.ActionType == ERPActionType.Entity || a.ActionType == ERPActionType.CreateEntity || a.ActionType == ERPActionType.CopyEntity) && !Field.ViewInfo.DirectEdit)
                            {
                                action_list.Add(new ActionToolbarItemModel(() => GetDefaultAction())
                                {
                                    Name = tr._("Bearbeiten"),
                                    Command = new DelegateCommand<object>((o) => { DoEditDialogAsync(GetDefaultAction(), false, o); }, (o) => CanEditDialog(GetDefaultAction())),
                                    IconName = "material/pencil"
                                });
                            }
                        }

                        // The following checks are separate ifs, but the action types differ, so
                        // an action matches at most one of them.
                        if (ac.ActionType == ERPActionType.ScanImport)
                        {
                            action_list.Add(new ActionToolbarItemModel(ac)
                            {
                                Command = new DelegateCommand<object>((o) => DoScan(ac), (o) => CanScan(ac))
                            });
                        }

                        // defaultActionType is always false for these types, so they open as
                        // edits, not creates.
                        if (ac.ActionType == ERPActionType.EditEntity || ac.ActionType == ERPActionType.ViewEntity || ac.ActionType == ERPActionType.EditDialog)
                        {
                            action_list.Add(new ActionToolbarItemModel(ac)
                            {
                                Command = new DelegateCommand<object>((o) => DoEditDialogAsync(ac, defaultActionType, o), (o) => CanEditDialog(ac))
                            });
                        }

                        // ViewSelection actions get a dedicated item model bound to this property
                        // model.
                        if (ac.ActionType == ERPActionType.ViewSelection)
                        {
                            action_list.Add(new SelectActionToolbarItemModel(this, ac));
                        }

                        // SelectedItems is read inside the lambdas, so export uses the selection
                        // current at execution time, not at build time.
                        if (ac.ActionType == ERPActionType.Export || ac.ActionType == ERPActionType.ReportExport)
                        {
                            action_list.Add(new ActionToolbarItemModel(ac){
                                Command = new DelegateCommand<object>((o) => DoExport(ac, SelectedItems), (o) => CanExport(ac, SelectedItems))
                            });
                        }

                        // Removing calls DoDelete with the selection current at execution time.
                        if (ac.ActionType == ERPActionType.RemoveEntityFrom)
                        {
                            action_list.Add(new ActionToolbarItemModel(ac)
                            {
                                Command = new DelegateCommand<object>((o) => DoDelete(ac, SelectedItems), (o) => CanDelete(ac, SelectedItems))
                            });
                        }
                    }
                }
            }

            Actions = action_list;

            // Items whose action is null, such as the generic edit button, default to appearing in
            // the context menu.
            foreach (var action in action_list.Where(a => a.Action?.ShowInContextMenu ?? true))
            {
                GridModel.ContextMenu.Add(new EntityContextMenuAction(action));
            }

            UpdateToolbarActions(action_list);

            // Called last so the grid picks up the new mode and data source after actions and
            // state are in place.
            GridModel.ParentDatasourceChanged();
        }

        /// <summary>
        /// Context-menu entry that wraps a toolbar item and forwards its command, icon, enabled and
        /// visible state to it each time they are read.
        /// </summary>
        private class EntityContextMenuAction : ContextMenuAction
        {
            private ActionToolbarItemModel m_model;
            
            public EntityContextMenuAction(ActionToolbarItemModel model)
            {
                m_model = model;
                // Forwards through m_model.Command at call time, so it follows the item's command
                // as it is at that moment.
                Command = new DelegateCommand<object>((o) => m_model.Command.Execute(o), (o) => m_model.Command.CanExecute(o));
            }

            /// <summary>
            /// Uses the action's context-menu name when it is not blank, then its display name, and
            /// the item's ActionName for items without an action.
            /// </summary>
            public override string Name
            {
                get
                {
                    var action = m_model.Action;
                    if (action != null)
                    {
                        if(!string.IsNullOrWhiteSpace(action.ContextMenuDisplayName))
                        {
                            return action.ContextMenuDisplayName;
                        }
                        return action.DisplayName;
                    }
                    return m_model.ActionName;
                }
            }

            /// <summary>
            /// True for items without an action (the generic edit button) and for EditEntity,
            /// Selection, Entity, Export and ReportExport actions.
            /// </summary>
            public override bool NeedsEntry
            {
                get
                {
                    var action = m_model.Action;
                    return action == null || (
                        action.ActionType == ERPActionType.EditEntity ||
                        action.ActionType == ERPActionType.Selection ||
                        action.ActionType == ERPActionType.Entity ||
                        action.ActionType == ERPActionType.Export ||
                        action.ActionType == ERPActionType.ReportExport);
                }
            }

            public override DevExpress.Mvvm.ICommand<object> Command { get; }
            public override string IconName { get => m_model.IconName; }
            public override bool IsEnabled { get => m_model.IsEnabled; }
            public override bool IsVisible { get => m_model.IsVisible; }
        }

        #endregion

        #region actions

        /// <summary>
        /// In inline mode, the default create or edit action is handled in the grid itself (a new
        /// row or an edit form) instead of a dialog; every other action opens the dialog.
        /// OnValueChanged runs only when the dialog reports true.
        /// </summary>
        public override async Task DoEditDialog(ERPViewAction action, bool isCreate, object actionParam)
        {
            if (UseInlineMode)
            {
                bool isNonDialogAction = false;

                // A create request with the default create action starts a new grid row.
                if (isCreate && action == ViewActions.GetDefaultCreateAction(Parent.Addon))
                {
                    isNonDialogAction = true;
                    GridModel.EditNewRow(action);
                }
                else if (SelectedItems.Length == 1 && !isCreate && action.ActionType == ERPActionType.EditEntity && action == ViewActions.GetDefaultEntityAction(Parent.Addon, SelectedItems.FirstOrDefault(), false))
                {
                    // Reached when exactly one row is selected, the request is not a create, the
                    // action is EditEntity and it is that row's default entity action; it opens
                    // the grid's edit form.
                    isNonDialogAction = true;
                    GridModel.OpenEditForm(action);
                }
                else if (!isCreate && action.ActionType == ERPActionType.CreateEntity && action == ViewActions.GetDefaultCreateAction(Parent.Addon))
                {
                    isNonDialogAction = true;
                    // A CreateEntity action that equals the default create action but is requested
                    // as a non-create also opens the edit form.
                    GridModel.OpenEditForm(action);
                }

                if(!isNonDialogAction)
                {
                    // open anyway
                    if (await DoEditDialogInternal(action, isCreate, actionParam))
                    {
                        OnValueChanged();
                    }
                }
            }
            else
            {
                if (await DoEditDialogInternal(action, isCreate, actionParam))
                {
                    OnValueChanged();
                }
            }
        }

        /// <summary>
        /// Looks up the row whose "__Id" matches entityId in the container's item list and focuses
        /// it; OnValueChanged runs only when the entity was saved.
        /// </summary>
        public override void CreationCompleted(bool hasSaved, int? entityId)
        {
            if (entityId != null)
            {
                // The lookup only searches ChangesContainer.ItemList, so rows held only in a
                // server data source are not matched here.
                GridModel.FocusByValue(ChangesContainer.ItemList.FirstOrDefault(a => GetValue<int>(a, "__Id") == entityId.Value));
            }

            if (hasSaved)
            {
                OnValueChanged();
            }
        }

        /// <summary>
        /// Server rows (ERPViewEntity) are converted to expandos through the changes container,
        /// expando rows are used as they are, and any other item type is skipped.
        /// </summary>
        public override ExpandoObject[] SelectedItems
        {
            get
            {
                var rt = new List<ExpandoObject>();
                if (GridModel != null)
                {
                    foreach (var item in GridModel.SelectedItems)
                    {
                        if (item is ERPViewEntity entity)
                        {
                            rt.Add(ChangesContainer.ConvertToExpando(entity));
                        }
                        else if (item is ExpandoObject obj)
                        {
                            rt.Add(obj);
                        }
                    }
                }
                return rt.ToArray();
            }
            // A null assignment is ignored; otherwise rows are selected by their "__Id" values.
            set
            {
                if (value == null)
                    return;

                GridModel.SelectByKey("__Id", true, value.Select(a => (object)GetValue<int>(a, "__Id")).ToArray());
            }
        }

        /// <summary>
        /// Reads the id from entity.__Id for server rows or the "__Id" member for expando rows;
        /// other item types are skipped.
        /// </summary>
        public override int[] SelectedItemIds
        {
            get
            {
                var rt = new List<int>();
                if (GridModel != null)
                {
                    foreach (var item in GridModel.SelectedItems)
                    {
                        if (item is ERPViewEntity entity)
                        {
                            rt.Add(entity.__Id);
                        }
                        else if (item is ExpandoObject obj)
                        {
                            rt.Add(GetValue<int>(obj, "__Id"));
                        }
                    }
                }
                return rt.ToArray();
            }
            // Null is ignored; the ids are boxed because SelectByKey takes object keys.
            set
            {
                if (value == null)
                    return;

                GridModel.SelectByKey("__Id", true, value.Cast<object>().ToArray());
            }
        }

        /// <summary>
        /// Local mode binds the container's item list directly; server mode builds a source from
        /// the view query once and reuses it until Update or disposal drops it.
        /// </summary>
        public override object DataSource
        {
            get
            {
                if (IsLocalMode)
                {
                    return ChangesContainer.ItemList;
                }
                else
                {
                    if (m_dataSource == null)
                    {
                        var result = Parent.Addon.ERPConnection.GetViewQuerable(Field.ViewInfo, ViewActions.ViewRef);

                        m_dataSource = DataSourceHelpers.GetDataSource(result);
                    }

                    return m_dataSource.Data;
                }

            }
        }

        /// <summary>
        /// Picks the source in order: while nothing has changed and the single value already
        /// carries referenced entities, those are wrapped; otherwise local mode waits for the
        /// pending refresh and wraps the item list (null when the list is null), and server mode
        /// runs the full view query. legacyMode is passed to every wrapper.
        /// </summary>
        public IEnumerable<JSEntityExpandoWrapper> GetReferencedObjects(bool legacyMode)
        {
            if (!m_changed && !HasChanges)
            {
                if(m_values.Length == 1 && m_values[0].ContainsRefEntities)
                {
                    return m_values[0].Entities.Select(a => new JSEntityExpandoWrapper(this, ChangesContainer.ConvertToExpando(a), legacyMode)).ToArray();
                }
            }

            if (IsLocalMode)
            {
                // Blocks until the background refresh ends; Task.Wait rethrows a fault of that
                // task as an AggregateException.
                m_updateTask?.Wait();

                if (ChangesContainer.ItemList == null)
                    return null;

                return ChangesContainer.ItemList.Select(a => new JSEntityExpandoWrapper(this, a, legacyMode)).ToArray();
            }
            else
            {
                // Loads every row of the view with ToList before wrapping, so the cost grows with
                // the view's size.
                return Parent.Addon.ERPConnection.GetViewQuerable(Field.ViewInfo, ViewActions.ViewRef).Queryable.ToList().Select(a => new JSEntityExpandoWrapper(this, ChangesContainer.ConvertToExpando(a), legacyMode)).ToList();
            }
        }

        #region Scan
        /// <summary>
        /// Ignores actions that are not ScanImport; any failure during import is logged and shown
        /// to the user instead of being thrown.
        /// </summary>
        public void DoScan(ERPViewAction action)
        {
            if (action.ActionType != ERPActionType.ScanImport)
            {
                return;
            }
            try
            {
                DirectScanImporter scanImp = new DirectScanImporter(Parent.Model.HelperService, Parent.Addon, action, true);

                scanImp.Import(this);
            }
            catch (Exception ex)
            {
                Logging.WriteError("Fehler beim Einscannen", ex);
                HelperService.ShowMessage(
                    tr._("Beim Import ist ein Fehler aufgetreten: \r\n{0}", ex.Unwrap().Message),
                    tr._("Fehler"),
                    DevExpress.Mvvm.MessageButton.OK,
                    DevExpress.Mvvm.MessageIcon.Error);
            }
        }

        /// <summary>
        /// Needs at least one direct scan profile and permission to run the action as an edit
        /// dialog.
        /// </summary>
        public bool CanScan(ERPViewAction action)
        {
            return ScanAvailable && CanEditDialog(action);
        }

        private bool ScanAvailable
        {
            get;
            set;
        }
        /// <summary>
        /// Prüft ob es einen Direkten Scan Auftrag gibt.
        /// Scan Aufträge mit "In bestehenden Eintrag einfügen" bzw. "Bestehende Ergebnisse überschreiben" sind hier irrelevant.
        /// </summary>
        private void UpdateScanAvailable()
        {
            // Missing ViewActions or profiles give false, and any exception while reading the
            // profiles is logged and also gives false.
            try
            {
                ScanAvailable = ViewActions?.ScanProfiles?.Where(a => !a.AddToExistingEntry && a.IsDirectProfile).Any() ?? false;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                ScanAvailable = false;
            }
        }
        #endregion

        #region Select

        /// <summary>
        /// Loads the selection view behind a wait window, shows the selection dialog, then links
        /// the chosen entities: locks them, loads them, marks them as selected, saves them under
        /// the action's DialogRef, and in DirectEdit releases the locks again. A load failure or an
        /// empty result stops with a message, and any other exception ends in the outer catch,
        /// which shows its message.
        /// </summary>
        public void DoSelect(ERPViewAction action)
        {
            try
            {
                if (CanSelect(action))
                {
                    bool saveResult = false;
                    // DialogRef serves as the lock owner, the save reference and the entities'
                    // ReferenceChangeReference.
                    int dialog_act = action.DialogRef;

                    string filter = GetActionFilter(action);
                    
                    using (EntitySelectionModel sm = new EntitySelectionModel(this, action, filter))
                    {
                        try
                        {
                            // saveResult becomes the outcome of UpdateView; false is reported
                            // below as no records found for this action.
                            WaitWindow.Show(tr._("Die Daten werden geladen."), Task.Run(() => { saveResult = sm.UpdateView(Parent.Model.HelperService); }), Parent.Model.HelperService);
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                            Parent.Model.HelperService.ShowMessage(
                                tr._("Beim Laden ist ein Fehler aufgetreten: \r\n{0}", ex.Unwrap().Message),
                                tr._("Fehler"),
                                DevExpress.Mvvm.MessageButton.OK,
                                DevExpress.Mvvm.MessageIcon.Error);
                            return;
                        }

                        if (!saveResult)
                        {
                            Parent.Model.HelperService.ShowMessage(
                                tr._("Für diese Aktion wurden keine Datensätze gefunden."),
                                tr._("Hinweis"),
                                DevExpress.Mvvm.MessageButton.OK,
                                DevExpress.Mvvm.MessageIcon.Information);

                            return;
                        }
                        EntitySelectionDlg entityDlg = new EntitySelectionDlg(Parent.Model.HelperService)
                        {
                            DataContext = sm
                        };

                        // An embedded dialog is hosted inside the current model; otherwise it
                        // opens modally over the current window, and a null result counts as
                        // cancel.
                        if (Parent.Model.EmbeddedDialog != null
                        ? Parent.Model.HelperService.HostDialog(entityDlg).GetValueOrDefault()
                            : WPFExtensions.ShowDialog(entityDlg, Parent.Model.HelperService?.CurrentWindow).GetValueOrDefault())
                        {
                            var selectedIds = sm.SelectedIds;
                            List<int> new_ent_lst = new List<int>();
                            // Local mode skips ids that are already in the item list. Example:
                            // chosen [3, 5, 8] with 5 already listed gives [3, 8]; server mode
                            // keeps all chosen ids.
                            if (IsLocalMode)
                            {
                                foreach (int id in selectedIds)
                                {
                                    if (!ChangesContainer.ItemList.Any(a => GetValue<int>(a, "__Id") == id))
                                    {
                                        new_ent_lst.Add(id);
                                    }
                                }
                            }
                            else
                            {
                                new_ent_lst.AddRange(selectedIds);
                            }

                            if (new_ent_lst.Any())
                            {
                                string add_mssg = string.Empty;
                                string msg = tr._("Lock aufheben konnte nicht durchgeführt werden.");
                                Exception innerException = null;

                                // Each lock failure is turned into a user message; the finally
                                // block then throws one combined exception, so nothing is loaded
                                // or saved and the outer catch shows it. On success innerException
                                // stays null and the finally block does nothing.
                                try
                                {
                                    Parent.Model.EntityLockDict.AcquireLock(dialog_act, ViewActions.SourceId, new_ent_lst.ToArray());
                                }
                                catch (ERPException ex) when (ex.Type == RequestResultType.LockFailed || ex.Type == RequestResultType.OpenDialogLockFailed)
                                {
                                    add_mssg = tr._("In einem anderen Dialog oder durch einen anderen Benutzer ist der benötigte Datensatz zur Bearbeitung geöffnet.{0}Bitte schließen und versuchen Sie es erneut.", ex.SubMessage);
                                    innerException = ex;
                                }
                                catch (ERPException ex) when (ex.Type == RequestResultType.ViewNotLockable)
                                {
                                    add_mssg = tr._("Die Verknüpfung von Datensätzen durch den Benutzer wurde deaktiviert. Wenden Sie sich bitte an Ihren Administrator.");
                                    innerException = ex;
                                }
                                catch (Exception ex)
                                {
                                    add_mssg = tr._("Es ist ein unerwarteter Fehler aufgetreten: {0}", ex.Unwrap().Message);
                                    innerException = ex;
                                }
                                finally
                                {
                                    if (innerException != null)
                                    {
                                        throw new Exception(add_mssg + Environment.NewLine + msg, innerException);
                                    }
                                }

                                try
                                {
                                    // Both the container's resolver and the fetch use the view's
                                    // select-entity action.
                                    EntityReferencePropertyEntityContainer container = new EntityReferencePropertyEntityContainer(this, null, ids => ViewActions.GetSelectEntityAction(), false);
                                    var entities = container.GetEntites(ViewActions.GetSelectEntityAction(), new_ent_lst.ToArray());
                                    foreach (var ent in entities)
                                    {
                                        // Unchanged entities are switched to Modified so the save
                                        // includes them; an existing ActionReference is kept, and
                                        // only a missing one takes the dialog reference.
                                        if (ent.State == EntityState.Unchanged)
                                            ent.State = EntityState.Modified;
                                        ent.ReferenceState = EntityRefenceState.Selected;
                                        ent.ReferenceChangeReference = dialog_act;

                                        if (ent.ActionReference == null)
                                            ent.ActionReference = ent.ReferenceChangeReference;
                                    }
                                    container.SaveEntities(dialog_act, entities, null);

                                    // Locks are released right after saving only in DirectEdit;
                                    // otherwise they stay held.
                                    if (Field.ViewInfo.DirectEdit)
                                        Parent.Model.EntityLockDict.ReleaseLock(dialog_act, new_ent_lst.ToArray());
                                }
                                finally
                                {
                                    // Runs even when loading or saving throws, so the field is
                                    // marked changed and notified before the exception reaches the
                                    // outer catch.
                                    m_changed = true;
                                    OnValueChanged();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Parent.Model.HelperService.ShowMessage(ex.Unwrap().Message,
                    tr._("Fehler"),
                    DevExpress.Mvvm.MessageButton.OK,
                    DevExpress.Mvvm.MessageIcon.Error);
            }
        }

        /// <summary>
        /// Fails for a null action, for an action CanExecuteNonViewAction rejects, for a field that
        /// is not editable, or while a child model is open.
        /// </summary>
        public bool CanSelect(ERPViewAction action)
        {
            if (action == null)
                return false;

            if (!CanExecuteNonViewAction(action))
                return false;

            if (!IsEditable)
                return false;
            
            if (ChildModel != null)
                return false;
                
            return true;
        }

        #endregion



        #endregion

        /// <summary>
        /// Read from the property store and written only through SetViewActions, which Update
        /// calls.
        /// </summary>
        public override ERPViewActions ViewActions
        {
            get
            {
                return GetValue<ERPViewActions>();
            }
        }

        private void SetViewActions(ERPViewActions value)
        {
            SetValue(value);
        }

        /// <summary>
        /// Ermittelt einen benutzerdiefinierten Filter
        /// </summary>
        public override string GetActionFilter(ActionToolbarItemModel action)
        {
            return GetActionFilter(action?.ActionName);
        }

        private string GetActionFilter(ERPViewAction action)
        {
            return GetActionFilter(action?.ActionName);
        }

        /// <summary>
        /// Returns null for an empty name or when no filter has been stored for that action since
        /// the last Update.
        /// </summary>
        private string GetActionFilter(string actionName)
        {
            if (!string.IsNullOrEmpty(actionName) && m_actionFilters.TryGetValue(actionName, out string v))
            {
                return v;
            }
            return null;
        }

        /// <summary>
        /// Legt einen benutzerdefinierten Filter ab
        /// </summary>
        public override void SetActionFilter(ActionToolbarItemModel action, string filter)
        {
            SetActionFilter(action?.ActionName, filter);
        }

        /// <summary>
        /// An empty action name is logged and ignored; otherwise any earlier filter for that name
        /// is overwritten.
        /// </summary>
        private void SetActionFilter(string actionId, string filter)
        {
            if(string.IsNullOrEmpty(actionId))
            {
                Logging.WriteError("Advanced Query ActionId == null");
                return;
            }
            m_actionFilters[actionId] = filter;
        }

        /// <summary>
        /// IsEditable depends on IsReadOnly, so its change is raised after the base class updates
        /// read-only state.
        /// </summary>
        public override void UpdateReadOnly()
        {
            base.UpdateReadOnly();
            RaisePropertyChanged(nameof(IsEditable));
        }

        /// <summary>
        /// Example: with IsReadOnly true but DirectEdit on, a single valid value still counts as
        /// editable.
        /// </summary>
        public bool IsEditable => !m_alwaysReadOnly && (!IsReadOnly || Field.ViewInfo.DirectEdit);

        /// <summary>
        /// Pending changes in any value count, as does an open child model that reports changes.
        /// </summary>
        public override bool HasChanges
        {
            get
            {
                if (m_values.Any(a => a.HasChanges))
                {
                    return true;
                }
                return ChildModel?.HasChanged() ?? false;
            }
        }

        /// <summary>
        /// An open child dialog with changes is saved first; a failure there is only logged so the
        /// base commit still runs.
        /// </summary>
        public override void CommitPending()
        {
            if (ChildModel?.HasChanged() ?? false)
            {
                try
                {
                    ChildModel.SaveInternalDialog();
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }

            base.CommitPending();
        }

        /// <summary>
        /// Each value reloads its own data first, so Update rebuilds from the reloaded state.
        /// </summary>
        public override void Revert()
        {
            foreach (var value in m_values)
            {
                value.Reload();
            }

            Update();
        }

        /// <summary>
        /// Needs an editable field and a default create-entity reference in the current view
        /// actions.
        /// </summary>
        public bool CanAddChilds => IsEditable && ViewActions.GetDefaultCreateEntityRef(Parent.Addon).HasValue;

        /// <summary>
        /// Only a single visible value can count as set. When nothing has changed and the value
        /// already carries at least one entity, that answers at once. Otherwise it waits up to one
        /// second for a running refresh and then checks the local item count, or runs the whole
        /// server query and tests for any row.
        /// </summary>
        public override bool IsSet
        {
            get
            {
                if (m_values.Length == 1 && IsVisibleServer)
                {
                    if (!HasChanges && !m_changed)
                    {
                        if (m_values.Length == 1 && m_values[0].ContainsRefEntities)
                        {
                            if (m_values[0].Entities?.Any() == true)
                            {
                                return true;
                            }
                        }
                    }
                    if (m_updateTask != null && !m_updateTask.IsCompleted)
                    {
                        m_updateTask.Wait(1000);
                    }
                    if (IsLocalMode)
                    {
                        return ChangesContainer.ItemList.Count > 0;
                    }
                    return Parent.Addon.ERPConnection.GetViewQuerable(Field.ViewInfo, ViewActions.ViewRef).Queryable.ToList().Any();
                }
                return false;
            }
        }

        #region custom actions


        /// <summary>
        /// Asks for confirmation only in plain server mode (neither tag nor local mode), with a
        /// singular or plural message by item count. Removal is delegated to the first value model;
        /// afterwards the grid reloads with an empty selection on its dispatcher and the change is
        /// announced.
        /// </summary>
        public void DoDelete(ERPViewAction action, params ExpandoObject[] items)
        {
            if (!CanDelete(action, items))
                return;

            if (!UseTagMode && !IsLocalMode)
            {
                if (HelperService.ShowMessage(tr.P_("Möchten Sie den gewählten Datensatz wirklich aus der Liste entfernen?\r\nDer Datensatz wird nicht gelöscht.", "Möchten Sie die {0} gewählten Datensätze wirklich aus der Liste entfernen?\r\nDie Datensätze werden nicht gelöscht.", items.Length, items.Length),
                    tr._("Hinweis"),
                    DevExpress.Mvvm.MessageButton.YesNo,
                    DevExpress.Mvvm.MessageIcon.Warning) != DevExpress.Mvvm.MessageResult.Yes)
                {
                    return;
                }
            }

            m_values.FirstOrDefault()?.DoDelete(action, items);

            m_changed = true;

            GridModel?.Dispatcher.BeginInvoke(() =>
            {
                ReloadDataSource(Array.Empty<object>());
            });


            OnValueChanged();
        }

        /// <summary>
        /// Checks run in order: the action must be executable and the field editable, with no child
        /// model open, at least one item, a non-null action, and the entity not already in the
        /// current path.
        /// </summary>
        public bool CanDelete(ERPViewAction action, params ExpandoObject[] items)
        {
            if (!CanExecuteNonViewAction(action))
            {
                return false;
            }

            if (!IsEditable)
            {
                return false;
            }

            if (ChildModel != null)
            {
                return false;
            }

            if (items == null || items.Length == 0 || action == null)
                return false;

            if (IsEntityInPath())
            {
                return false;
            }

            // With a ConditionField set, each item must hold exactly true there; in local mode
            // items whose "__Id" is zero or less skip this check.
            if (!string.IsNullOrEmpty(action.ConditionField))
            {
                foreach (var item in items)
                {
                    if (!ChangesContainer.IsLocalMode || item.GetValue<int>("__Id") > 0)
                    {
                        object value = EntityCopyHelper.GetValue(item, action.ConditionField);
                        if (value == null || !(value is bool && (bool)value))
                            return false;
                    }
                }
            }

            // This check reads the grid's current SelectedItems rather than the items argument;
            // any row with "$Protected" true blocks removal.
            foreach (var item in SelectedItems)
            {
                object value = EntityCopyHelper.GetValue(item, "$Protected");
                if (value != null && value is bool && (bool)value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The items only pass the CanExport check; the export itself runs on the current
        /// SelectedItemIds.
        /// </summary>
        public void DoExport(ERPViewAction action, params ExpandoObject[] items)
        {
            if (!CanExport(action, items))
                return;

            DataExport.ExportHelper.DoExport(HelperService, null, action, SelectedItemIds, this);
        }

        /// <summary>
        /// Export is refused with no items or unsaved changes, and when GetAction finds no action
        /// for the selected ids.
        /// </summary>
        public bool CanExport(ERPViewAction action, params ExpandoObject[] items)
        {
            if (items == null || items.Length == 0 || HasChanges)
                return false;

            if (this.GetAction(action, SelectedItemIds) == null)
            {
                return false;
            }

            return true;
        }
        #endregion

        public ConnectionAddon Addon => Parent.Addon;
        public int SourceId => ViewActions.SourceId;
        public ISMEHelperService HelperService => Parent.Model.HelperService;
        /// <summary>
        /// Passes the current selection as a non-null array, so the reload selects those rows
        /// again.
        /// </summary>
        public void ReloadDataSource()
        {
            ReloadDataSource(SelectedItems);
        }

        /// <summary>
        /// The container's resolver always returns GetDefaultAction(), whichever action is passed
        /// in.
        /// </summary>
        public IEntityContainer GetEntityContainer(ERPViewAction action)
        {
            return new EntityReferencePropertyEntityContainer(this, null, ids => GetDefaultAction(), false);
        }
    }
}
