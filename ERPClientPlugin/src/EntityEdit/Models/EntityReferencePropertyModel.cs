/*
 * Presents one reference (link) property to another ERP view entity for one or more edited records
 * at once, keeping every record's EntityReferenceValueModel for the field in step. Update gathers
 * those value models from Parent.Values, listens to their changes, works out whether they agree
 * (HasEqualValues, MultiSet, read-only state), subscribes to change notifications for the
 * referenced view, chooses local or server mode and rebuilds the toolbar actions. In local mode
 * the lookup items are the ChangesContainer's ItemList, which UpdateGridItems fills either inline
 * or on a background task kept in m_updateTask. In server mode the items come from a lazily built
 * data source or queryable over the ERP connection. Writing ValueId fans the id out to every
 * record, and SaveView notifications for the same view trigger a refresh of the lookup data.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core.Native;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Exceptions;
using DevExpress.Data;
using DevExpress.Xpf.Core;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;
using MelnoTec.ERP.Util;
using DevExpress.Xpf.Core.DataSources;
using DevExpress.Xpf.Core.ServerMode;
using DevExpress.Data.Async;
using System.Windows.Threading;
using DevExpress.Xpf;
using MelnoTec.SME.GUI;
using System.Windows.Controls.Primitives;
using static MelnoTec.Common.Logging;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Grid.Themes;
using System.ComponentModel.Design;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using MelnoTec.Common;
using DevExpress.Xpf.Layout.Core;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.ExpressionEditor;
using DevExpress.Xpf.PivotGrid.OLAP.Filtering.Languages;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.ExpressionEditor.Parsing;
using DevExpress.Xpf.Editors.ExpressionEditor.VTreeBuilders;
using DevExpress.Xpf.PivotGrid.WpfCloudDataSource;
using DevExpress.Xpf.Layout.Native;
using DevExpress.CodeParser;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Lookup-editor model for a single reference field; its shown state (ValueId, selection,
    /// toolbar) is derived from the value models that Update collects, so Update must run again
    /// whenever the parent records change.
    /// </summary>
    internal class EntityReferencePropertyModel : EntityReferencePropertyModelBase, IReferenceValueModel, IReferenceValueModelBase
    {
        /// <summary>
        /// Starts as true so nothing is editable before Update has run. Update sets it when there
        /// are no records or any record is invalid, UpdateGridItems sets it when the local refresh
        /// fails, and IsReadOnly ORs it with the base state.
        /// </summary>
        private bool m_alwaysReadOnly = true;  //Set this value to indicate that the control should be read only even though the property says writeable

        /// <summary>
        /// Stays true while Update runs and, when items load in the background, until that task
        /// ends. During that time further Update calls are ignored, CanChangeMultiSet allows any
        /// change and the ValueId setter does not call OnValueChanged.
        /// </summary>
        private bool m_inUpdate = false;

        /// <summary>
        /// True only while the ValueId setter writes into the records, so ValuePropertyChanged does
        /// not recompute HasEqualValues and MultiSet from a half-written set of values.
        /// </summary>
        private bool m_inValueSet = false;

        /// <summary>
        /// Starts empty rather than null so ChangesContainer, UpdatingItems and the Any/All checks
        /// work before the first Update; Update replaces the array each time it runs.
        /// </summary>
        private EntityReferenceValueModel[] m_values = new EntityReferenceValueModel[] { };

        /// <summary>
        /// Server-mode data source; the DataSource getter builds it on first use, and Update and
        /// Dispose drop it so it is rebuilt for the current view.
        /// </summary>
        private DevExpress.Xpf.Core.DataSources.ListSourceDataSourceBase m_dataSource;
        /// <summary>
        /// Subscription handle returned by RequestViewNotifications. It is held while the first
        /// record is valid and disposed when the field becomes invalid or the model is disposed.
        /// </summary>
        private EntryLock m_viewChangeLock;
        /// <summary>
        /// Stays null when items load synchronously; SetFieldValue and ValueObject block on it so
        /// they only read a fully loaded ItemList.
        /// </summary>
        private Task m_updateTask;  //Running task to update entity list.

        /// <summary>
        /// Order matters: the dummy container must exist before anything reads ChangesContainer,
        /// because m_values is still empty, and Update needs the notification handler in place to
        /// catch saves of the view.
        /// </summary>
        public EntityReferencePropertyModel(EntityPropertyList parent, ERPDialogField field)
            : base(parent, field)
        {
            m_dummyChangesContainer = new EntityChangesContainer(null);

            // Dispose removes the same handler with the same connection and event name.
            EntityPropertyList.AddHandler<ERPConnection, NotificationEventArgs>(Parent.Addon.ERPConnection, nameof(ERPConnection.Notifications), ERPConnectionNotification);
            UseInlineMode = false;
            Update();
        }

        /// <summary>
        /// Reacts only to SaveView notifications whose "ViewRef" value equals the current ViewRef
        /// as a string; notifications for other views, or that arrive after disposal, are ignored.
        /// </summary>
        private void ERPConnectionNotification(object sender, NotificationEventArgs e)
        {
            if (IsDisposed)
                return;

            if (ViewActions != null && e.Notifications.Any(n => n.Values.ContainsKey("ViewRef") == true && n.Values["ViewRef"] == ViewActions.ViewRef.ToString() && n.Type == NotificationType.SaveView))
            {
                // Local mode reloads the item list. Server mode reloads on the grid's dispatcher,
                // and passing null makes ReloadDataSource keep the current selection.
                if (IsLocalMode == true)
                    RefreshLocalData(null);
                else
                    GridModel.Dispatcher.BeginInvoke(() => ReloadDataSource(null));
            }
        }

        /// <summary>
        /// Base disposal runs first; the extra clean-up is done only for explicit disposal, not for
        /// finalisation.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing == true)
            {
                var dispatcher = Dispatcher;
                // CheckAccess is false only when a dispatcher exists and the caller is on another
                // thread. In that case the lookup service is destroyed asynchronously on the
                // dispatcher; with no dispatcher it is destroyed inline.
                if (dispatcher?.CheckAccess() == false)
                {
                    dispatcher.BeginInvoke(() =>
                    {
                        LookUpService?.Destroy();
                    });
                }
                else
                {
                    LookUpService?.Destroy();
                }
                // Unsubscribes, releases the view-notification subscription and drops the data
                // source so nothing keeps this model alive or reloads it after disposal.
                EntityPropertyList.RemoveHandler<ERPConnection, NotificationEventArgs>(Parent.Addon.ERPConnection, nameof(ERPConnection.Notifications), ERPConnectionNotification);
                m_viewChangeLock?.Dispose();
                m_viewChangeLock = null;
                m_dataSource = null;
            }
        }

        public ConnectionAddon Addon
        {
            get { return Parent.Addon; }
        }

        /// <summary>
        /// Resolved through Parent.Model.HelperService on each access; it is null when the model or
        /// helper service is missing, and callers then run their work on the current thread.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get
            {
                var model = Parent.Model; if (model == null) return null;
                var helperService = model.HelperService; if (helperService == null) return null;
                return helperService.ThreadDispatcher;
            }
        }

        /// <summary>
        /// Reloading is a full Update, which re-reads the records, mode and toolbar actions.
        /// </summary>
        public override void Reload()
        {
            Update();
        }

        /// <summary>
        /// Toolbar items decide their visibility through IsVisibleFunc, so they are told to
        /// re-query it whenever the read-only state is recomputed.
        /// </summary>
        public override void UpdateReadOnly()
        {
            base.UpdateReadOnly();
            if (Actions != null)
            {
                foreach (var i in Actions.OfType<ActionToolbarItemModel>())
                {
                    i.RaiseVisibleChanges();
                }
            }
        }

        /// <summary>
        /// Resolved through GetService on every access, so it may be null before the editor
        /// attaches the service or after it is gone.
        /// </summary>
        private ILookUpService LookUpService
        {
            get
            {
                return GetService<ILookUpService>();
            }
        }

        /// <summary>
        /// All records share the first record's changes container; the dummy container stands in
        /// when there are no records, so callers never get null.
        /// </summary>
        public override EntityChangesContainer ChangesContainer
        {
            get
            {
                return m_values.FirstOrDefault()?.ChangesContainer ?? m_dummyChangesContainer;
            }
        }

        /// <summary>
        /// Mirrors only the first record's flag; false when there are no records.
        /// </summary>
        public bool UpdatingItems
        {
            get { return m_values.FirstOrDefault()?.UpdatingItems == true; }
        }

        /// <summary>
        /// A null argument means "keep the current selection". The ids are captured before
        /// marshalling, so the selection that gets restored is the one present when the call was
        /// made.
        /// </summary>
        public override void ReloadDataSource(object[] toSelect)
        {
            toSelect = toSelect ?? SelectedItemIds.Cast<object>().ToArray();

            var dispatcher = Dispatcher;
            // Calls from other threads are re-posted to the dispatcher and return at once, so the
            // refresh runs later, on the UI thread.
            if (dispatcher?.CheckAccess() == false)
            {
                dispatcher.BeginInvoke(() => { ReloadDataSource(toSelect); });
                return;
            }

            LookUpService?.RefreshData();
            // Non-int entries are dropped. The SelectedItemIds setter writes ValueId only if the
            // ids differ, so restoring an unchanged selection does not mark the records as
            // changed.
            SelectedItemIds = toSelect.OfType<int>().ToArray();
        }

        /// <summary>
        /// While true, HasChanges reports false and Validate skips the mandatory check. When the
        /// value changes, command states are re-queried, and when it falls back to false,
        /// HasChanges is re-raised so the pending changes show again.
        /// </summary>
        public bool IsAsyncOperationInProgress
        {
            get { return GetValue<bool>(); }
            set
            {
                if (SetValue(value) == true)
                {
                    CommandManager.InvalidateRequerySuggested();
                    if (value == false)
                        RaisePropertyChanged(nameof(HasChanges));
                }
            }
        }

        /// <summary>
        /// The value is reported as changed only when the dialog says it made changes, so a
        /// cancelled dialog leaves ValueObject cached.
        /// </summary>
        public async override Task DoEditDialog(ERPViewAction action, bool isCreate, object actionParam)
        {
            bool changesMade = await DoEditDialogInternal(action, isCreate, actionParam);
            if (changesMade == true)
            {
                OnValueChanged();
            }
        }

        /// <summary>
        /// Dropping the cached object makes the next ValueObject read fetch the referenced entity
        /// again.
        /// </summary>
        protected override void OnValueChanged()
        {
            m_valueObject = null;
            base.OnValueChanged();
        }

        /// <summary>
        /// Built on first use from the current view and cached; Update clears it in server mode so
        /// a new view gets a new queryable.
        /// </summary>
        private IQueryable Queryable
        {

            get
            {
                if (m_queryable == null)
                {
                    m_queryable = Parent.Addon.ERPConnection.GetViewQuerable(Field.ViewInfo, ViewActions.ViewRef, null, true).Queryable;
                }
                return m_queryable;
            }
        }


        /// <summary>
        /// Returns null without ViewActions or after disposal. Local mode returns the container's
        /// item list directly; server mode builds the data source once and then reuses it.
        /// </summary>
        public override object DataSource
        {
            get
            {
                if (ViewActions == null || IsDisposed)
                    return null;
                else
                {
                    if (IsLocalMode == true)
                        return ChangesContainer.ItemList;
                    else
                    {
                        if (m_dataSource == null)
                        {
                            var viewSource = Parent.Addon.ERPConnection.GetViewQuerable(Field.ViewInfo, ViewActions.ViewRef, null, true);
                            m_dataSource = DataSourceHelpers.GetDataSource(viewSource);
                        }
                        return m_dataSource.Data;
                    }
                }
            }
        }

        /// <summary>
        /// Local mode uses the base implementation. Server mode runs the view query itself and,
        /// when the grid has a filter or a sorted column, asks for a filtered and ordered service
        /// instead.
        /// </summary>
        public override IEnumerable<ExpandoObject> GetVisibleItems()
        {
            if (IsLocalMode == true)
                return base.GetVisibleItems();
            else
            {
                var viewSource = Parent.Addon.ERPConnection.GetViewQuerable(Field.ViewInfo, ViewActions.ViewRef, null, true);
                IQueryable<ERPViewEntity> query = viewSource.Queryable;

                // Only the first sorted column in GridColumns order is used. For example, if Name
                // is ascending and Date descending and Name comes first, rows are ordered by Name
                // ascending only.
                IColumnInfo orderInfo = GridModel.GridColumns.FirstOrDefault(i => i.ColumnState.SortOrder != ColumnSortOrder.None);

                if (GridModel.FilterCriteria != null || orderInfo != null)
                {
                    dynamic dataService = DataSourceHelpers.GetDataServiceWrapper(viewSource);

                    if (GridModel.FilterCriteria != null)
                    {
                        dataService = dataService.Where(GridModel.FilterCriteria);
                    }

                    ServerModeOrderDescriptor[] serverModeOrderDescriptors = null;

                    if (orderInfo != null)
                    {
                        // The descending flag is true only for ColumnSortOrder.Descending; any
                        // other non-None order sorts ascending.
                        var orderDescriptor = new ServerModeOrderDescriptor(new OperandProperty(orderInfo.FieldName), orderInfo.ColumnState.SortOrder == ColumnSortOrder.Descending);
                        serverModeOrderDescriptors = new[] { orderDescriptor };
                    }

                    query = DataSourceHelpers.GetFilteredDataService(viewSource, GridModel.FilterCriteria, serverModeOrderDescriptors);
                }

                return ToExpando(query);
            }
        }

        /// <summary>
        /// Enumerated lazily: the query runs only when the caller iterates, and each entity is
        /// converted through the changes container at that moment.
        /// </summary>
        private IEnumerable<ExpandoObject> ToExpando(IQueryable<ERPViewEntity> query)
        {
            foreach (var item in query)
            {
                yield return ChangesContainer.ConvertToExpando(item);
            }
        }

        /// <summary>
        /// The stored value is converted to the type of the searched value before comparing. For
        /// example, a stored long 5 compared with an int 5 becomes int 5 and matches. A missing or
        /// null stored value never matches, and a value that cannot be converted makes
        /// Convert.ChangeType throw.
        /// </summary>
        private bool CompareValues(ExpandoObject exp, string field, object value, Type valueType)
        {
            var storedValue = GetValue<Object>(exp, field);
            if (storedValue == null)
                return false;
            var convertedValue = Convert.ChangeType(storedValue, valueType);
            return convertedValue.Equals(value);
        }

        //
        //Set the value of a property
        //
        //returns true in case of successfully setting the value
        //<field>     name of the field
        //<value>     value to set the field too
        public bool SetFieldValue(string field, object value)
        {
            // Null clears the reference on all records and always counts as success.
            if (value == null)
            {
                ValueId = null;
                return true;
            }

            if (IsLocalMode == true)
            {
                Type type = value.GetType();
                // Blocks the caller until the background load ends, so the search below sees the
                // complete item list.
                if(m_updateTask?.IsCompleted == false)
                {
                    m_updateTask.Wait();
                }
                // The first item whose field matches wins; later matches are ignored.
                var entity = ChangesContainer.ItemList.FirstOrDefault(exp => CompareValues(exp, field, value, type));
                if (entity != null)
                {
                    ValueId = GetValue<int>(entity, nameof(ERPViewEntity.__Id));
                    return true;
                }
            }
            else
            {
                // The server query takes the __Id of the first ERPViewEntity returned for the
                // field and value.
                foreach (object obj in Queryable.Where(field, value))
                {
                    if (obj is ERPViewEntity)
                    {
                        ERPViewEntity d = obj as ERPViewEntity;
                        ValueId = d.__Id;
                        return true;
                    }
                }
            }
            // Reached when neither mode finds a match; ValueId is left unchanged, a warning is
            // logged and false is returned.
            WriteWarn("Query to get a link with the property " + Field.FieldName + " and field " + field + " with value " + value?.ToString() + " returned no entry.");
            return false;
        }

        /// <summary>
        /// Clears the reference for every record through the ValueId setter, then marks the
        /// property as explicitly set.
        /// </summary>
        public void Clear()
        {
            ValueId = null;
            MultiSet = true;
        }

        /// <summary>
        /// Taken from the lookup template's resources under the key "PopupPart"; null if that
        /// resource is missing or is not a ControlTemplate.
        /// </summary>
        public ControlTemplate PopupContentTemplate
        {
            get
            {
                return LookUpEditTemplate.Resources["PopupPart"] as ControlTemplate;
            }
        }
        #region SelectedItems

        /// <summary>
        /// Holds at most one item. A lookup item that is already an ExpandoObject is returned as
        /// is, an ERPViewEntity is converted, and anything else gives an empty array. Only the
        /// first element's __Id is used on set, and null or empty clears the reference.
        /// </summary>
        public override ExpandoObject[] SelectedItems
        {
            get
            {
                if (SelectedLookupItem is ExpandoObject)
                    return new ExpandoObject[] { SelectedLookupItem as ExpandoObject };

                if (SelectedLookupItem is ERPViewEntity)
                    return new ExpandoObject[] { ChangesContainer.ConvertToExpando(SelectedLookupItem as ERPViewEntity) };
                return new ExpandoObject[0];
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    ValueId = null;
                    return;
                }

                ValueId = GetValue<int>(value.First(), nameof(ERPViewEntity.__Id));
            }
        }

        //
        //Ids of the selected Values.
        public override int[] SelectedItemIds
        {
            // Holds zero or one id, because a reference field has a single target.
            get
            {

                if (ValueId != null)
                    return new int[] { ValueId.Value };
                return new int[] { };
            }
            set
            {
                // Writes only when the content differs. Only the first id is used, so setting [4,
                // 9] makes ValueId 4.
                if (ArrayEqual(value, SelectedItemIds) == false)
                {
                    if (value == null || value.Length == 0)
                    {
                        ValueId = null;
                        return;
                    }
                    ValueId = value.First();
                }
            }
        }

        //
        //Check if both arrays are equal in content
        private bool ArrayEqual(int[] a, int[] b)
        {
            // Null counts as empty, so null and an empty array compare equal; otherwise the
            // elements are compared in order.
            a = a ?? Array.Empty<int>();
            b = b ?? Array.Empty<int>();

            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Changing the selection calls UpdatePreview through the SetValue callback.
        /// </summary>
        public object SelectedLookupItem
        {
            get { return GetValue<object>(); }
            set
            {
                SetValue(value, UpdatePreview);
            }
        }
        #endregion

        //
        //Update preview if other preview don't have selected a reference
        private void UpdatePreview()
        {
            // Finds the preview bound to the same field name and refreshes it only when that
            // preview has not picked a reference item of its own.
            var model = Parent?.Model?.PreviewModels.FirstOrDefault(pm => string.Equals(pm.PropertyModel?.FieldName, FieldName));
            if (model != null && model.ReferenceItemSelected == false)
                model.Update();
        }

        #region Update
        /// <summary>
        /// Rebuilds the whole state from the parent's records: the subscriptions, agreement flags,
        /// read-only and visibility state, mode, data loading and toolbar actions. Revert, Reload
        /// and the constructor call it.
        /// </summary>
        private void Update()
        {
            if (m_inUpdate)  //Prevent reentrance
                return;

            // Clears the cached referenced object and any previous load task before the state is
            // rebuilt.
            m_valueObject = null;
            m_updateTask = null;
            try
            {
                m_inUpdate = true;

                // Handlers are removed from the old records before the array is replaced, so stale
                // records stop driving ValuePropertyChanged.
                if (m_values != null)
                {
                    foreach (var i in m_values)
                    {
                        PropertyChangedEventManager.RemoveHandler(i, ValuePropertyChanged, string.Empty);
                    }
                }

                // One entry per parent record whose value for this field is an
                // EntityReferenceValueModel; records holding another kind of value are left out.
                m_values = Parent.Values.Select(c => c.Values[Field.FieldName]).OfType<EntityReferenceValueModel>().ToArray();

                if (m_values != null)
                {
                    foreach (var i in m_values)
                    {
                        PropertyChangedEventManager.AddHandler(i, ValuePropertyChanged, string.Empty);
                    }
                }

                var firstValue = m_values.FirstOrDefault();
                

                // Read-only when there are no records or any record is invalid; all records must
                // be valid before editing is allowed.
                m_alwaysReadOnly = m_values.Length == 0 || !m_values.All(v => v.IsValid);
                // HasEqualValues is evaluated only when at least one valid record exists, so firstValue is
                // never null here. Example: three records all pointing to id 7 give true, while 7,
                // 7, 9 gives false.
                HasEqualValues = !m_alwaysReadOnly && m_values.All(v => v.Value.Equals(firstValue.Value));

                // The referenced entity is cached only when all records agree and the first record
                // already has the entity loaded, which avoids a query in ValueObject.
                if (HasEqualValues == true && firstValue.Entity != null && firstValue.ContainsRefEntities == true)
                {
                    m_valueObject = ChangesContainer.ConvertToExpando(firstValue.Entity);
                }

                // Once the current shared reference is known, it is excluded from the client
                // filter.
                ExcludeSelectionFromClientFilter();

                // Gives the container the entities of every record that has them, so restore
                // actions cover all edited records.
                ChangesContainer.InitialRestoreActions(m_values.Where(v => v.Property != null && v.Property.Entities != null).SelectMany(i => i.Property.Entities));

                // Changed records that agree give MultiSet true, changed records that differ give
                // null, and no changes give false. For example, records changed to 7 and 7 give
                // true; 7 and 9 give null.
                if (m_values.Any(v => v.HasChanges))
                {
                    if (HasEqualValues == true)
                        MultiSet = true;
                    else
                        MultiSet = null;
                }
                else
                    MultiSet = false;

                // When the first record is missing or invalid, the field is hidden from the server
                // side and the view subscription is released.
                if (firstValue?.IsValid != true)
                {
                    IsVisibleServer = false;

                    m_viewChangeLock?.Dispose();
                    m_viewChangeLock = null;
                }
                else
                {
                    SetViewActions(firstValue.ViewActions);
                    // The new subscription is requested before the old one is disposed, so there
                    // is no gap in notifications. When the view has cache info, the subscription
                    // is made for its cache reference id.
                    var previousLock = m_viewChangeLock;
                    if (ViewActions.CacheInfo != null)
                    {
                        m_viewChangeLock = Parent.Addon.ERPConnection.RequestViewNotifications(firstValue.ViewActions.ViewRef, firstValue.ViewActions.CacheInfo.CacheRefId);
                    }
                    else
                    {
                        m_viewChangeLock = Parent.Addon.ERPConnection.RequestViewNotifications(firstValue.ViewActions.ViewRef);
                    }
                    previousLock?.Dispose();

                    // Server mode is used only for direct-edit views without cache info; every
                    // other view loads its items locally.
                    if (Field.ViewInfo.DirectEdit == true && ViewActions.CacheInfo == null)
                        IsLocalMode = false;
                    else
                        IsLocalMode = true;

                    // Visible only when every record reports the field as visible.
                    IsVisibleServer = m_values.All(v => v.IsVisible);

                    EntityReferenceValueModelBase[] values = m_values;

                    EditStateServer = GetServerEditState(values);
                }


                if (IsVisibleServer == true)
                {
                    if (IsLocalMode == true)
                    {
                        // With NoAsyncLoad the items load before Update returns; otherwise they
                        // load on a thread-pool task, and m_inUpdate stays set until that task
                        // ends.
                        if (Parent.Model.NoAsyncLoad == true)
                            UpdateGridItems();
                        else
                            m_updateTask = Task.Run(() => UpdateGridItems());
                    }
                    else
                    {
                        // Server mode drops the data source and queryable so they are rebuilt for
                        // the possibly new view. Here the lookup service is destroyed
                        // synchronously through Invoke, whereas Dispose only posts it.
                        MultiSet = false;
                        if (m_dataSource != null)
                        {
                            m_dataSource = null;
                            RaisePropertyChanged(nameof(DataSource));
                            var dispatcher = Dispatcher;
                            if (dispatcher?.CheckAccess() == false)
                            {
                                dispatcher.Invoke(() => { LookUpService?.Destroy(); });
                            }
                            else
                            {
                                LookUpService?.Destroy();
                            }
                        }
                        if (m_queryable != null)
                        {
                            m_queryable = null;
                        }
                    }
                }
                // MultiSet ends as false at this point; CanChangeMultiSet accepts this because
                // m_inUpdate is still set.
                MultiSet = false;

                List<ActionToolbarItemModel> toolbarActions = new List<ActionToolbarItemModel>();
                var actions = ViewActions;
                if (actions?.ViewActions?.Length > 0)
                {
                    // The default edit action is kept only when it appears in the toolbar and has
                    // no dialog action; otherwise every Edit action gets its own dialog command.
                    var def = ViewActionHelper.GetDefaultEditAction(ViewActions, Parent.Addon);
                    if (def?.ShowInToolbar == false || !string.IsNullOrEmpty(def?.DialogAction))
                        def = null;

                    foreach (var i in actions.ViewActions)
                    {
                        var s = i;
                        // Create, CreateMultiple and ShowDialog actions open the dialog in create
                        // mode.
                        if (s.ActionType == ERPActionType.Create || s.ActionType == ERPActionType.CreateMultiple || s.ActionType == ERPActionType.ShowDialog)
                        {
                            toolbarActions.Add(new ActionToolbarItemModel(i) { Command = new DelegateCommand<object>(o => DoEditDialogAsync(s, true, o), o => CanEditDialog(s)), IsVisibleFunc = () => CanExecuteNonViewAction(s) });
                            if (def == null)
                            {
                                // When there is no default edit action and the view is not
                                // direct-edit, a generic "edit value" item is added right after
                                // the last create-type action. For example, [Create, ShowDialog,
                                // Delete] gives Create, ShowDialog, edit value, Delete.
                                if (i == actions.ViewActions.Last(v => v.ActionType == ERPActionType.Create || v.ActionType == ERPActionType.CreateMultiple || v.ActionType == ERPActionType.ShowDialog) && !Field.ViewInfo.DirectEdit)
                                {
                                    toolbarActions.Add(new ActionToolbarItemModel(GetDefaultAction()) { Name = tr._("MenuEditValueDialog"), Command = new DelegateCommand<object>(o => DoEditDialogAsync(GetDefaultAction(), false, o), o => CanEditDialog(GetDefaultAction())), IconName = "EditValueIcon", IsVisibleFunc = () => CanExecuteNonViewAction(s) });
                                }
                            }
                        }
                        else if (s.ActionType == ERPActionType.Edit)
                        {
                            // The kept default edit action is bound to the shared EditCommand
                            // rather than to a new dialog command.
                            if (s == def)
                                toolbarActions.Add(new ActionToolbarItemModel(i) { Command = EditCommand, IconName = i.IconName ?? "EditValueIcon", IsVisibleFunc = () => CanExecuteNonViewAction(s) });
                            else
                                toolbarActions.Add(new ActionToolbarItemModel(i) { Command = new DelegateCommand<object>(o => DoEditDialogAsync(s, false, o), o => CanEditDialog(s)), IsVisibleFunc = () => CanExecuteNonViewAction(s) });
                        }
                        else if (s.ActionType == ERPActionType.Delete || s.ActionType == ERPActionType.DeleteMultiple)
                        {
                            toolbarActions.Add(new ActionToolbarItemModel(i) { Command = new DelegateCommand<object>(o => DoEditDialogAsync(s, false, o), o => CanEditDialog(s)), IsVisibleFunc = () => CanExecuteNonViewAction(s) });
                        }
                        else if (s.ActionType == ERPActionType.BulkEdit || s.ActionType == ERPActionType.BulkEditMultiple)
                        {
                            // Bulk-edit items have no IsVisibleFunc, unlike the other action
                            // items.
                            toolbarActions.Add(new ActionToolbarItemModel(i) { Command = new DelegateCommand<object>(o => DoEditDialogAsync(s, false, o), o => CanEditDialog(s)), });
                        }
                    }
                }
                //Special action for clearing values
                toolbarActions.Add(new ActionToolbarItemModel { Name = tr._("MenuClearValue"), Command = new DelegateCommand<object>((object o) => ValueId = null, o => ValueId.HasValue), IconName = "RemoveIcon", IsVisibleFunc = () => CanExecuteNonViewAction(null) && IsRefEditable });

                // The list is published as Actions and then handed to UpdateToolbarActions.
                Actions = toolbarActions;
                UpdateToolbarActions(toolbarActions);
            }
            finally
            {
                // With a background load, m_inUpdate is cleared by a continuation on the thread
                // pool once UpdateGridItems finishes, including when it fails; otherwise it is
                // cleared at once.
                if (m_updateTask != null)
                {
                    m_updateTask.ContinueWith(ta =>
                    {
                        m_inUpdate = false;
                    });
                }
                else
                    m_inUpdate = false;
            }

            // The grid is told that its source changed only after a successful Update; a reentrant
            // call returns before reaching this point.
            GridModel.ParentDatasourceChanged();
        }

        #endregion

        /// <summary>
        /// While m_inUpdate is set, every MultiSet value is accepted, so the agreement flags can be
        /// set even on read-only fields.
        /// </summary>
        protected override bool CanChangeMultiSet(bool? value)
        {
            if (m_inUpdate)  //allow to set missing values while updating.
                return true;
            return base.CanChangeMultiSet(value);
        }

        //Event handler called when value of a property of a value entity changed.
        private void ValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only HasChanges from a record triggers a recompute, and not while the ValueId setter
            // is writing. The rules are the same as in Update: MultiSet is true, null or false.
            if (e.PropertyName == nameof(EntityReferenceValueModel.HasChanges))
            {
                if (m_inValueSet == false)
                {
                    var firstValue = m_values.FirstOrDefault();
                    HasEqualValues = !m_alwaysReadOnly && m_values.All(i => i.Value.Equals(firstValue.Value));
                    ExcludeSelectionFromClientFilter();
                    if (m_values.Any(i => i.HasChanges))
                    {
                        if (HasEqualValues == true)
                            MultiSet = true;
                        else
                            MultiSet = null;
                    }
                    else
                        MultiSet = false;
                }
            }
            // The notification is raised for every property change of any record, whether or not
            // the state above was recomputed.
            RaisePropertyChanged();
        }

        /// <summary>
        /// Exclude the selected item from the current filter
        /// </summary>
        private void ExcludeSelectionFromClientFilter()
        {
            // An id is excluded only when all records agree; with values 7 and 9, null is passed
            // and nothing is excluded.
            int? id = null;
            if (HasEqualValues)
                id = m_values?.FirstOrDefault()?.Value;

            ExcludeFromFilter(id);
        }

        /// <summary>
        /// HasChanges depends on this flag, so changing it also raises HasChanges.
        /// </summary>
        public override bool HasEqualValues
        {
            get { return base.HasEqualValues; }
            protected set
            {
                base.HasEqualValues = value;
                RaisePropertiesChanged(nameof(HasChanges));
            }
        }

        /// <summary>
        /// Like HasEqualValues, each assignment also raises HasChanges.
        /// </summary>
        public override bool? MultiSet
        {
            get
            {
                return base.MultiSet;
            }
            set
            {
                base.MultiSet = value;
                RaisePropertiesChanged(nameof(HasChanges));
            }
        }

        //
        //Update the reference if no constraints were responding to the value id.
        private void UpdateGridItems()
        {
            // May run on a background thread. Result blocks until the local refresh ends, and a
            // false result makes the field read-only.
            ChangesContainer.InitialRestoreActions(m_values.Where(v => v.Property != null && v.Property.Entities != null).SelectMany(i => i.Property.Entities));
            if (RefreshLocalData(null).Result == false)
            {
                m_alwaysReadOnly = true;
            }
        }

        #region ViewActions
        /// <summary>
        /// Readable by everyone but set only through SetViewActions, which stores the value under
        /// this property name so bindings are notified.
        /// </summary>
        public override ERPViewActions ViewActions
        {
            get { return GetValue<ERPViewActions>(); }
        }

        /// <summary>
        /// Update uses it to install the first record's view actions.
        /// </summary>
        private void SetViewActions(ERPViewActions value)
        {
            SetValue<ERPViewActions>(value, nameof(ViewActions));
        }
        #endregion

        /// <summary>
        /// Cached expando of the referenced entity; OnValueChanged and Update clear it.
        /// </summary>
        private System.Dynamic.ExpandoObject m_valueObject;

        /// <summary>
        /// Built lazily by the Queryable property.
        /// </summary>
        private System.Linq.IQueryable m_queryable;

        /// <summary>
        /// Stands in for the shared container whenever no record exists.
        /// </summary>
        private EntityChangesContainer m_dummyChangesContainer;

        //
        //Validate that the current field has a value
        public override bool Validate(out string message)
        {
            // Skipped for optional fields and while an async operation runs. It fails only when no
            // shared id exists and some record has no value. For example, 5 and null fail, while 5
            // and 9 pass even though ValueId is null.
            message = null;
            if (IsMandatory && IsAsyncOperationInProgress == false)
            {
                if (ValueId == null && (m_values == null || m_values.Any(a => a == null || a.Value == null)))
                {
                    message = tr._("ValueNotSpecified", DisplayName);
                    return false;  //Value is not specified for mandatory field.
                }

            }
            return true;
        }

        public override void MultiSetSelected()
        {
            // Writing ValueId to itself sets HasEqualValues and MultiSet to true and notifies the
            // parent. When the records differ, the getter yields null, so every record is set to
            // null.
            ValueId = ValueId;
        }

        #region Value

        /// <summary>
        /// Returns null unless all records agree, using the stored HasEqualValues flag; otherwise
        /// it returns the first record's value.
        /// </summary>
        public int? ValueId
        {
            get
            {
                if (GetValue<bool>(nameof(HasEqualValues)) == false)
                    return null;
                return m_values.First().Value;
            }
            set
            {
                // Only records with a different value are written; HasEqualValues and MultiSet
                // become true in any case. OnValueChanged runs only for a real change outside
                // Update, while the parent is notified on every set.
                m_inValueSet = true;
                try
                {
                    bool changed = false;
                    foreach (var i in m_values)
                    {
                        if (i.Value != value)
                        {
                            i.Value = value;
                            changed = true;
                        }
                    }

                    HasEqualValues = true;
                    MultiSet = true;
                    if (changed)
                    {
                        ExcludeSelectionFromClientFilter();
                        if (m_inUpdate == false)
                            OnValueChanged();
                    }
                    Parent.PropertyValueChanged(this);
                }
                finally
                {
                    m_inValueSet = false;
                }
            }
        }

        #endregion

        //
        //Invalidate the current required state of the commands, most interesting for some commands which are disabled while this task is running.
        private void InvalidateRequerySuggested()
        {
            // Posts the command re-query to the dispatcher when called from another thread;
            // otherwise it runs inline.
            var dispatcher = Dispatcher;
            if (dispatcher?.CheckAccess() == false)
            {
                dispatcher.BeginInvoke(() => CommandManager.InvalidateRequerySuggested());
                return;
            }
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Computed only when a shared id exists, then cached. Server mode, or a read on the UI
        /// thread while the background load is still running, looks the entity up by __Id through
        /// the queryable, so the UI thread never reaches the Wait below. Other reads wait for the
        /// load and search the local item list.
        /// </summary>
        public ExpandoObject ValueObject
        {
            get
            {
                if (m_valueObject == null)
                {
                    if (ValueId.HasValue)
                    {
                        var dispatcher = Dispatcher;
                        if (IsLocalMode == false || (m_updateTask?.IsCompleted == false && dispatcher?.CheckAccess() == true))
                        {
                            if (ValueId.HasValue)
                            {
                                foreach (var entity in Queryable.Where(nameof(ERPViewEntity.__Id), ValueId.Value))
                                {
                                    if (entity is ERPViewEntity)
                                    {
                                        ERPViewEntity viewEntity = entity as ERPViewEntity;
                                        m_valueObject = ChangesContainer.ConvertToExpando(viewEntity);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //While the processing grid items is still running wait for it to complete.
                            if (m_updateTask?.IsCompleted == false)
                            {
                                m_updateTask.Wait();
                            }

                            m_valueObject = ChangesContainer.ItemList.FirstOrDefault((ExpandoObject eo) => GetValue<int>(eo, nameof(ERPViewEntity.__Id)) == ValueId.Value);
                        }
                    }
                }
                return m_valueObject;
            }
        }

        /// <summary>
        /// Plain stored value; nothing in this class reads or writes it.
        /// </summary>
        public int? InitialValueId { get; set; }


        /// <summary>
        /// Also read-only when no records exist, or when any record is invalid or failed to load,
        /// even if the base state allows editing.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return m_alwaysReadOnly || (base.IsReadOnly);
            }
        }

        /// <summary>
        /// False while the field is hidden or an async operation runs. Otherwise, pending entity
        /// changes in the shared container count before the per-record flags.
        /// </summary>
        public override bool HasChanges
        {
            get
            {
                if (EditStateServer == EditState.Hidden || IsAsyncOperationInProgress == true)
                    return false;

                if (ChangesContainer.HasEntityChanges == true)
                    return true;
                return m_values.Any(a => a.HasChanges);
            }
        }

        /// <summary>
        /// Every record reloads its stored value first; Update then rebuilds the agreement flags,
        /// mode and actions from the reloaded state.
        /// </summary>
        public override void Revert()
        {
            foreach (var i in m_values)
            {
                i.Reload();
            }
            Update();
        }

        /// <summary>
        /// Treats the same instance as equal. Otherwise it compares only the entity counts and the
        /// id of the first entity, so the lists [3, 4] and [3, 8] count as equal.
        /// </summary>
        private bool Equal(ERPEntityEntityProperty a, ERPEntityEntityProperty b)
        {
            if (a == b)
                return true;

            if (a.Entities.Count != b.Entities.Count)
                return false;

            if (a.Entities.Count == 0)
                return true;

            if (a.Entities[0].Id != b.Entities[0].Id)
                return false;

            return true;
        }

        /// <summary>
        /// True only when all records share a non-null reference.
        /// </summary>
        public override bool IsSet
        {
            get
            {
                return ValueId != null;
            }
        }
    }
}
