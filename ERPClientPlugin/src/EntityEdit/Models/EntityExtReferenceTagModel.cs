/*
 * Keeps an entity's tag assignments in step with a tag editor. It loads the tags the entity
 * already references (assigned) and the tags a tag table offers (available) into two private hash
 * sets, then mirrors those sets into bindable properties for the view. Every change goes through
 * PerformExclusive, which queues actions and drains them in order on the dispatcher thread; each
 * drain ends with UpdateTagDisplay. Changes include initialization, parent permission changes,
 * tags added or removed in the editor, and new tags typed in. Adding, removing and creating tags
 * build create or delete view-action models from the parent and save them; in local mode
 * RefreshLocalTags reconciles the unsaved changes in the parent's changes container. Init must run
 * first, because editor changes are ignored until it has.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Editors;
using static MelnoTec.Common.tr;
using MelnoTec.ERP.Util;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Stays attached to its parent reference property model for its whole life. Dispose detaches
    /// the parent's PropertyChanged handler and ends any tag view notification subscription.
    /// </summary>
    internal class EntityExtReferenceTagModel : ViewModelBase, IDisposable
    {
        private readonly string IdProperty = Strings.IdPropertyName;
        /// <summary>
        /// Marker key written onto each tag read from the tag view, with the value bool.TrueString.
        /// A tag without it counts as created locally and not yet saved, and only such tags are
        /// dropped by RefreshLocalTags or kept across a reload in local mode.
        /// </summary>
        private readonly string ServerSideProperty = (nameof(EntityExtReferenceTagModel) + "_" + Strings.ServerSideName).ToLowerInvariant();
        /// <summary>
        /// Key set on an assigned changes-container item to record the id of a tag created
        /// alongside it. GetTagId reads it before the tag id column when the item's own id is zero
        /// or negative.
        /// </summary>
        private readonly string NewItemTagIdProperty = (nameof(EntityExtReferenceTagModel) + "_" + Strings.NewItemTagId).ToLowerInvariant();

        /// <summary>
        /// Column on an assigned item that holds the id of the tag it points to, as opposed to
        /// IdProperty, which is the item's own id.
        /// </summary>
        private readonly string TagIdProperty = MgmtEditDialogTagModel.TagIdColumnName;
        /// <summary>
        /// First part of the constructor's path. It is matched against reference field names in
        /// create models to reach the tag table.
        /// </summary>
        private readonly string TagTableName;
        /// <summary>
        /// Second part of the constructor's path: the column that holds a tag's text. Rows lacking
        /// it are skipped when loading, and new tags get their name written into it.
        /// </summary>
        private readonly string TagFieldName;

        private EntityExtReferencePropertyModel m_parent;
        /// <summary>
        /// Guards the handoff between PerformExclusive and ProcessActions: enqueueing, dequeueing
        /// and m_inProcessing change together under it.
        /// </summary>
        private object m_actionProcessingLock = new object();
        private ConcurrentQueue<Action> m_actionQueue = new ConcurrentQueue<Action>();
        /// <summary>
        /// True while a ProcessActions loop is scheduled or running, so a second loop is not
        /// started.
        /// </summary>
        private bool m_inProcessing;
        /// <summary>
        /// Set by InitInt. Until then UpdateTagDisplayInt ignores editor changes.
        /// </summary>
        private bool m_initComplete;

        private HashSet<ExpandoObject> m_availableTags = new HashSet<ExpandoObject>();
        private HashSet<ExpandoObject> m_assignedTags = new HashSet<ExpandoObject>();
        /// <summary>
        /// Ids of changes-container actions RefreshLocalTags has already handled. Ids are removed
        /// again when their action is taken out of the container.
        /// </summary>
        private List<int> m_executedActions = new List<int>();

        /// <summary>
        /// Handle returned by RequestViewNotifications; disposing it in StopTagTableListen ends
        /// that request.
        /// </summary>
        private EntryLock m_notificationFlag;
        /// <summary>
        /// View id of the tag table after a successful load. Null means not loaded or no longer
        /// listening.
        /// </summary>
        private int? m_tagViewId;

        /// <summary>
        /// The path must split on '.' into exactly two non-blank parts, otherwise ArgumentException
        /// is thrown. For example "Tag.Name" gives TagTableName "Tag" and TagFieldName "Name",
        /// which also becomes the display column; "A.B.C" and "Tag." are rejected.
        /// </summary>
        public EntityExtReferenceTagModel(EntityExtReferencePropertyModel parent, string tagFieldColumnPath)
        {
            this.m_parent = parent;
            string[] split = tagFieldColumnPath?.Split('.');

            if (split == null || split.Length != 2 || !split.All(a => !string.IsNullOrWhiteSpace(a)))
                throw new System.ArgumentException();

            this.TagTableName = split[0];
            this.TagFieldName = split[1];

            this.TagNameColumnName = this.TagFieldName;

            // Listens to the parent so permission properties can be refreshed when its IsEditable
            // changes.
            EntityPropertyList.AddHandler(this.m_parent, nameof(INotifyPropertyChanged.PropertyChanged), new EventHandler<PropertyChangedEventArgs>(ParentPropertyChanged));
        }

        /// <summary>
        /// Bound list of selectable tags. UpdateTagDisplay edits it in place, so items the view
        /// already shows keep their identity.
        /// </summary>
        public ObservableCollection<ExpandoObject> AvailableTags
        {
            get => GetValue<ObservableCollection<ExpandoObject>>();
            set => SetValue<ObservableCollection<ExpandoObject>>(value);
        }

        /// <summary>
        /// Bound list of shown assignments. UpdateTagDisplay replaces it with a new list only when
        /// its members change.
        /// </summary>
        public List<ExpandoObject> AssignedTags
        {
            get => GetValue<List<ExpandoObject>>();
            set => SetValue<List<ExpandoObject>>(value);
        }

        public string TagNameColumnName
        {
            get => GetValue<string>();
            set => SetValue<string>(value);
        }

        public string ErrorText
        {
            get => GetValue<string>();
            set => SetValue<string>(value);
        }

        /// <summary>
        /// Once set by SetError it makes IsReadOnly true, and it also counts as TagsLoaded, so
        /// LoadAvailableTags does not retry.
        /// </summary>
        public bool ErrorOccured
        {
            get => GetValue<bool>();
            set => SetValue<bool>(value);
        }

        public bool AdditionalTagsAvailable
        {
            get => GetValue<bool>();
            set => SetValue<bool>(value);
        }

        public bool IsLocalMode
        {
            get => this.m_parent.IsLocalMode;
        }

        public bool IsReadOnly
        {
            // Read only unless the parent exists and its IsRefEditable is exactly true, or
            // whenever an error has occurred.
            get => m_parent?.IsRefEditable != true || ErrorOccured;
        }

        public bool CanAddTags
        {
            // Requires a live, editable model, a default create action from the parent's view
            // actions, and the parent's consent to edit with that action's dialog.
            get
            {
                if (this.IsDisposed || this.IsReadOnly)
                    return false;

                var action = this.m_parent?.ViewActions?.GetDefaultCreateAction(this.m_parent.Parent.Addon);

                if (action == null)
                    return false;

                return this.m_parent.CanEditDialog(action);
            }
        }

        /// <summary>
        /// True once the tag view is being listened to or an error was flagged.
        /// </summary>
        private bool TagsLoaded => this.m_tagViewId.HasValue || this.ErrorOccured;

        private bool IsDisposed  {get;set;}

        #region Entity updates and model replacements
        /// <summary>
        /// Runs the action inline when already on the dispatcher thread or when there is no
        /// dispatcher. In both cases it returns an already finished task.
        /// </summary>
        private System.Threading.Tasks.Task OnGuiThread(Action ac)
        {
            // A null action is not run; the finished task carries false.
            if (ac == null) return System.Threading.Tasks.Task.FromResult(false);

            var dispatcher = this.m_parent.Parent?.Model?.Dispatcher;
            // With no dispatcher, CheckAccess yields null rather than false, so the action runs
            // inline.
            if (dispatcher?.CheckAccess() == false)
                return dispatcher.BeginInvoke(ac).Task;

            ac();
            return System.Threading.Tasks.Task.FromResult(true);
        }

        /// <summary>
        /// The shown text defaults to the translated fatal-error message and the logged text
        /// defaults to the shown one. SetError(x, y) shows x and logs y, while SetError() shows and
        /// logs the default.
        /// </summary>
        private void SetError(string errorMessage = null, string logError = null)
        {
            string eMsg = _(Strings.ERR_EntityInit_Tag_TranslationFatalError);
            if (!string.IsNullOrEmpty(errorMessage))
                eMsg = errorMessage;

            string eMsgLog = eMsg;
            if (!string.IsNullOrWhiteSpace(logError))
                eMsgLog = logError;
            this.ErrorText = eMsg;

            Logging.WriteError(eMsgLog);
            this.ErrorOccured = true;
        }

        private ExpandoObject GetAvailableTagById(int tagId)
        {
            // Compares against IdProperty; tags whose id is not an int never match.
            return m_availableTags?.FirstOrDefault(a => EntityCopyHelper.GetValue(a, IdProperty) is int i && i == tagId);
        }

        /// <summary>
        /// An item with id at most zero is unsaved, so the tag id recorded under
        /// NewItemTagIdProperty wins over the tag id column. Id -3 with a recorded 17 gives 17; id
        /// 5 gives the tag id column value; a non-int id also reads the tag id column.
        /// </summary>
        private int? GetTagId(ExpandoObject tag)
        {
            if(EntityCopyHelper.GetValue(tag, IdProperty) is int i && i <= 0)
            {
                return ((EntityCopyHelper.GetValue(tag, NewItemTagIdProperty))
                    ?? EntityCopyHelper.GetValue(tag, TagIdProperty)) as int?;
            }
            return EntityCopyHelper.GetValue(tag, TagIdProperty) as int?;
        }

        private void PerformExclusive(Action ea)
        {
            // After disposal new work is dropped instead of queued.
            if (this.IsDisposed)
                return;

            // Only the first caller schedules ProcessActions. Actions queued while that loop runs
            // are drained by the same loop, so they still run in order on the interface thread.
            // The loop clears the flag once it finds the queue empty.
            lock (this.m_actionProcessingLock)
            {
                this.m_actionQueue.Enqueue(ea);
                if (this.m_inProcessing)
                    return;
                this.m_inProcessing = true;
            }
            // The returned task is not awaited. Off the interface thread this returns at once and
            // the queue drains later.
            OnGuiThread(ProcessActions);
        }

        /// <summary>
        /// Drains the queue one action at a time. An exception from one action is logged and the
        /// loop goes on with the next. On disposal it returns at once and skips the display update.
        /// </summary>
        private void ProcessActions()
        {
            while (true)
            {
                Action dequeued;
                // The flag is cleared under the lock PerformExclusive queues under, so an action
                // queued from any thread is either taken by this loop or schedules a new one.
                lock (this.m_actionProcessingLock)
                {
                    if (!this.m_actionQueue.TryDequeue(out dequeued))
                    {
                        this.m_inProcessing = false;
                        break;
                    }
                }
                try
                {
                    if (this.IsDisposed)
                        return;

                    dequeued?.Invoke();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            // Runs once per drain, after the queue is empty, so a burst of queued actions
            // refreshes the view only once.
            UpdateTagDisplay();
        }
        #endregion

        public void Init()
        {
            // Queued like every other change, so it runs after any work already waiting.
            PerformExclusive(() => InitInt());
        }

        /// <summary>
        /// Resets both caches and bound lists and forgets the tag view id, then reloads only the
        /// assigned tags. Available tags stay empty until LoadAvailableTags or UpdateTagList runs.
        /// m_initComplete is set even if loading the assignments failed.
        /// </summary>
        private void InitInt()
        {
            ClearDataCaches();
            
            this.AvailableTags = new ObservableCollection<ExpandoObject>();
            this.AssignedTags = new List<ExpandoObject>();
            this.m_tagViewId = null;
            UpdateAssignedTags();

            this.m_initComplete = true;
        }

        /// <summary>
        /// Command for the view. It loads only while nothing is loaded and no error was flagged, so
        /// after InitInt cleared the view id it loads again.
        /// </summary>
        [Command]
        public void LoadAvailableTags()
        {
            if (!this.TagsLoaded)
                UpdateTagList();
        }

        public void UpdateMediator()
        {
            // Re-reads the assigned tags through the queue; the display refresh follows when the
            // queue drains.
            PerformExclusive(() => UpdateAssignedTags());
        }

        private void ClearDataCaches()
        {
            // m_assignedTags can be null here, because UpdateAssignedTags sets it to null when
            // loading fails.
            if (m_assignedTags == null)
                m_assignedTags = new HashSet<ExpandoObject>();
            else
                m_assignedTags.Clear();

            if (m_availableTags == null)
                m_availableTags = new HashSet<ExpandoObject>();
            else
                m_availableTags.Clear();
        }

        private void ERPConnectionNotification(object sender, NotificationEventArgs e)
        {
            if (IsDisposed)
                return;

            // Reloads only on a DataInvalidated notification whose ViewRef parses as an int equal
            // to the tag view id. Other notifications and non-numeric ViewRef values are ignored.
            // The reload is queued, so it runs on the interface thread.
            if (this.m_tagViewId.HasValue && e.Notifications.Any(
                n => n.Values.ContainsKey("ViewRef") && int.TryParse(n.Values["ViewRef"], out int refId)
                     && this.m_tagViewId.Value == refId && n.Type == NotificationType.DataInvalidated))
            {
                UpdateTagList();
            }
        }

        /// <summary>
        /// Propagates value change in parent model.
        /// </summary>
        private void ParentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsDisposed)
                return;

            // Only IsEditable triggers a refresh; other parent properties are ignored.
            if (e.PropertyName == nameof(this.m_parent.IsEditable))
            {
                PerformExclusive(() => UpdatePermissions());
            }
        }

        /// <summary>
        /// Forces update of all relevant properties.
        /// </summary>
        private void UpdatePermissions()
        {
            // IsReadOnly and CanAddTags are computed, so raising their change lets bindings
            // re-read them.
            RaisePropertiesChanged(nameof(IsReadOnly), nameof(CanAddTags));
        }

        public void UpdateTagList()
        {
            PerformExclusive(() => UpdateTagListInt());
        }

        /// <summary>
        /// Builds a throwaway create model for the parent's default create action to reach the
        /// reference field named TagTableName. That field's view gives both the tag list and the
        /// view id to listen to. When tags cannot be added it returns true without loading, so
        /// TagsLoaded stays false. Any exception clears the available tags, stops listening and
        /// returns false.
        /// </summary>
        private bool UpdateTagListInt()
        {
            try
            {
                if (!this.CanAddTags)
                    return true;

                using var tagCreationModel = this.m_parent.GetModel(this.m_parent.ViewActions.GetDefaultCreateAction(this.m_parent.Parent.Addon), isCreate: true, noAsyncLoad: true);
                using var tagModel = tagCreationModel?.FieldList?.Where(f => f.DataType == ERPDataType.Reference && f.FieldName.Equals(this.TagTableName)).FirstOrDefault() as EntityReferencePropertyModel;

                int tagViewId = tagModel.ViewActions.ViewRef;
                var field = tagModel.Field;
                var availableTags = GetAvailableTags(tagModel, field, tagViewId);

                // Null here means GetAvailableTags threw; the available set is emptied and the
                // view configuration error is logged.
                if (availableTags == null)
                {
                    this.m_availableTags = new HashSet<ExpandoObject>();
                    Logging.WriteError(Strings.ERR_EntityInit_Tag_ViewConfiguration);
                }
                else if (this.m_availableTags.Count > 0)
                {
                    // Merges into the existing set by id. An id already known keeps its old
                    // expando, which gets the fresh values copied in, so objects bound in the view
                    // stay the same instances. Tags gone from the server drop out, and server rows
                    // whose id is not an int are skipped. Old {1,2} and server {2,3} give [old 2
                    // updated, new 3].
                    var oldTags = m_availableTags.ToDictionary(t => (int)EntityCopyHelper.GetValue(t, IdProperty));
                    var mergedTags = new List<ExpandoObject>();
                    foreach (var e in availableTags)
                    {
                        if (EntityCopyHelper.GetValue(e, IdProperty) is int i)
                        {
                            if (oldTags.ContainsKey(i))
                            {
                                mergedTags.Add(oldTags[i]);
                                IDictionary<string, object> target = oldTags[i];
                                //update System.Dynamic.ExpandoObjektcontainer
                                foreach (var kvp in e)
                                    target[kvp.Key] = kvp.Value;
                            }
                            else
                            {
                                mergedTags.Add(e);
                            }
                        }
                    }

                    // In local mode, old tags without the server-side marker were created locally
                    // and are not on the server yet, so they are carried over.
                    if (this.IsLocalMode)
                    {
                        //Add unsaved (new) Tags
                        mergedTags.AddRange(m_availableTags.Where(at => !string.Equals(EntityCopyHelper.GetValue(at, this.ServerSideProperty) as string, bool.TrueString, StringComparison.OrdinalIgnoreCase)));
                    }

                    // An empty merge result is logged as an error but still replaces the set.
                    if (mergedTags.Count == 0)
                    {
                        Logging.WriteError(Strings.ERR_EntityInit_TagAddFail);
                    }

                    m_availableTags = new HashSet<ExpandoObject>(mergedTags);
                }
                else
                {
                    // On a first load the server list is taken as it is.
                    m_availableTags = new HashSet<ExpandoObject>(availableTags);
                }

                // Listening starts only after a load that did not throw.
                StartTagTableListen(tagViewId);
                return true;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                m_availableTags.Clear();
                StopTagTableListen();
                return false;
            }
        }

        private void StartTagTableListen(int viewId)
        {
            // Switching to another view first ends the subscription to the previous one. A reload
            // of the same view (or one after InitInt forgot the view id) releases the earlier
            // handler and request too, so each reload does not add another.
            StopTagTableListen();
            // Each tag table load subscribes this handler to the connection's notifications and
            // asks for notifications on just this view.
            EntityPropertyList.AddHandler(this.m_parent.Parent.Addon.ERPConnection, nameof(this.m_parent.Parent.Addon.ERPConnection.Notifications), new EventHandler<NotificationEventArgs>(ERPConnectionNotification));
            this.m_tagViewId = viewId;
            this.m_notificationFlag = this.m_parent.Parent.Addon.ERPConnection.RequestViewNotifications(new int[] { viewId });
        }

        private void StopTagTableListen()
        {
            // Also clears m_tagViewId, so TagsLoaded falls back to ErrorOccured alone.
            EntityPropertyList.RemoveHandler(this.m_parent.Parent.Addon.ERPConnection, nameof(this.m_parent.Parent.Addon.ERPConnection.Notifications), new EventHandler<NotificationEventArgs>(ERPConnectionNotification));
            this.m_tagViewId = null;
            this.m_notificationFlag?.Dispose();
            this.m_notificationFlag = null;
        }

        /// <summary>
        /// A null result from GetAssignedTags means loading failed. The set becomes null and the
        /// error is flagged, which makes the editor read only.
        /// </summary>
        private bool UpdateAssignedTags()
        {
            IEnumerable<ExpandoObject> assignedTags = null;
            try
            {
                assignedTags = GetAssignedTags();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            if (assignedTags == null)
            {
                m_assignedTags = null;
                SetError(errorMessage: _(Strings.ERR_Data_Tag_InvalidConfiguration), logError: Strings.ERR_Data_Tag_NoReferenceDefault);
                return false;
            }

            m_assignedTags = new HashSet<ExpandoObject>(assignedTags);
            return true;
        }

        /// <summary>
        /// Reads every row of the tag view. Rows lacking TagFieldName are skipped with a single
        /// warning, and each kept row is converted to an expando carrying the server-side marker.
        /// An exception yields null instead of a partial list.
        /// </summary>
        private IEnumerable<ExpandoObject> GetAvailableTags(EntityReferencePropertyModelBase model, ERPDialogField field, int viewRef)
        {
            var availableTags = new List<ExpandoObject>();

            try
            {
                bool notAllTagsAvailable = false;
                var queryable = model.Parent.Addon.ERPConnection.GetViewQuerable(field.ViewInfo, viewRef)?.Queryable?.ToArray();

                if (queryable != null)
                {
                    foreach (var t in queryable)
                    {
                        if (t.HasProperty(this.TagFieldName))
                        {
                            var availableTag = model.ChangesContainer.ConvertToExpando(t);
                            ((IDictionary<string, object>)availableTag)[ServerSideProperty] = bool.TrueString;
                            availableTags.Add(availableTag);
                        }
                        else
                        {
                            notAllTagsAvailable = true;
                        }
                    }
                }

                if (notAllTagsAvailable)
                    Logging.WriteWarn(Strings.ERR_EntityProperty_Tag_Available_AdapterMismatch);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                availableTags = null;
            }

            // Sorts by the first view column whose SortOrder is not None. When no column has a
            // sort order, the rows keep the order of the view.
            var nameField = field.ViewInfo.ViewColumns.FirstOrDefault(a => a.SortOrder != SortOrder.None);
            if (nameField != null && availableTags != null && availableTags.Any())
                availableTags.Sort((a, b) => Compare(EntityCopyHelper.GetValue(a, nameField.FieldName), EntityCopyHelper.GetValue(b, nameField.FieldName), nameField.StorageType, nameField.SortOrder));

            return availableTags;
        }

        /// <summary>
        /// In local mode the assignments come from the parent's changes container, unsaved items
        /// included; otherwise they are queried from the parent's own view. An exception yields
        /// null, which UpdateAssignedTags reports as an error.
        /// </summary>
        private IEnumerable<ExpandoObject> GetAssignedTags()
        {
            var items = new List<ExpandoObject>();
            try
            {
                if (this.IsLocalMode)
                {
                    items = this.m_parent.ChangesContainer.ItemList.ToList();
                }
                else
                {
                    var queryable = this.m_parent.Parent.Addon.ERPConnection.GetViewQuerable(this.m_parent.Field.ViewInfo, this.m_parent.ViewActions.ViewRef)?.Queryable?.ToArray();

                    if (queryable != null)
                    {
                        foreach (var t in queryable)
                        {
                            items.Add(this.m_parent.ChangesContainer.ConvertToExpando(t));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                items = null;
            }

            // Uses the same ordering rule as the available tags: the first sorted column of the
            // parent's view.
            var nameField = this.m_parent.Field.ViewInfo.ViewColumns.FirstOrDefault(a => a.SortOrder != SortOrder.None);
            if (nameField != null && items != null && items.Any())
                items.Sort((a, b) => Compare(EntityCopyHelper.GetValue(a, nameField.FieldName), EntityCopyHelper.GetValue(b, nameField.FieldName), nameField.StorageType, nameField.SortOrder));

            return items;
        }

        #region Tag editing
        /// <summary>
        /// Compares the two values as the type the storage type names. A value whose runtime type
        /// does not fit the cast becomes null, which sorts before any value in ascending order.
        /// Integer 3 against 5 gives -1 ascending and 1 descending. Strings compare
        /// case-insensitively in the current culture.
        /// </summary>
        private int Compare(object rhs, object lhs, ERPStorageType type, SortOrder order)
        {
            int retVal = 0;

            switch (type)
            {
                case ERPStorageType.Integer:
                    retVal = Comparer<int?>.Default.Compare(rhs as int?, lhs as int?);
                    break;
                case ERPStorageType.DateTime:
                    retVal = Comparer<DateTime?>.Default.Compare(rhs as DateTime?, lhs as DateTime?);
                    break;
                case ERPStorageType.Double:
                    retVal = Comparer<decimal?>.Default.Compare(rhs as decimal?, lhs as decimal?);
                    break;
                case ERPStorageType.Boolean:
                    retVal = Comparer<bool?>.Default.Compare(rhs as bool?, lhs as bool?);
                    break;
                case ERPStorageType.String:
                default:
                    retVal = string.Compare(rhs as string, lhs as string, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.StringSort);
                    break;
            }

            if (order == SortOrder.Descending)
                retVal *= -1;

            return retVal;
        }

        /// <summary>
        /// First walks the changes container's entity actions not yet handled and links each
        /// referenced tag to its assigned item. A second pass then drops assignments whose item
        /// left the container, and for locally created tags also removes the tag and its pending
        /// entity action.
        /// </summary>
        private void RefreshLocalTags()
        {
            //Only local tags needs to be checked if they are now valid on the server.
            if (!this.IsLocalMode)
                return;

            var ccont = this.m_parent?.ChangesContainer;
            // Each action is recorded before any check, so an action skipped for having no
            // properties is not looked at again.
            foreach (var changeAction in this.m_parent?.ChangesContainer?.EntityActions)
            {
                if (m_executedActions.Contains(changeAction.Id))
                    continue;

                this.m_executedActions.Add(changeAction.Id);

                if (changeAction.Properties == null || !changeAction.Properties.Any())
                    continue;

                foreach (var prop in changeAction.Properties)
                {
                    if (changeAction.State != EntityState.Deleted)
                    {
                        // Only a property referencing exactly one entity is treated as the tag
                        // reference; deleted actions are passed over.
                        if (prop is ERPEntityEntityProperty eep && eep.Entities?.Count == 1)
                        {
                            var convEntity = ccont.ConvertToExpando(eep.Entities.FirstOrDefault());
                            if (convEntity == null || EntityCopyHelper.GetValue(convEntity, IdProperty) is not int tagId)
                                continue;

                            // The tag is already known, so the container item whose resolved tag
                            // id matches becomes an assignment.
                            var tagToAddToAvailableTags = m_availableTags.Where(at => EntityCopyHelper.GetValue(at, IdProperty) is int at_id && at_id == tagId).FirstOrDefault();

                            if (tagToAddToAvailableTags != null)
                            {
                                var assignedTag = ccont.ItemList.Where(ac => this.GetTagId(ac) is int ac_id && (ac_id == tagId)).FirstOrDefault();
                                if (assignedTag != null)
                                {
                                    m_assignedTags.Add(assignedTag);
                                }
                                else
                                {
                                    //What happended?
                                    Logging.WriteError(Strings.ERR_Data_EntityProperty_Tag_Available);
                                }
                            }
                            else
                            {
                                // The tag is not known yet, so it was just created. The container
                                // item whose own id equals the action id gets the new tag id
                                // recorded under NewItemTagIdProperty, which lets GetTagId resolve
                                // it. The converted tag then joins the available set and the item
                                // joins the assigned set.
                                var convertedEntity = ccont.ItemList.Where(ad => EntityCopyHelper.GetValue(ad, IdProperty) is int ad_id && ad_id == changeAction.Id).FirstOrDefault();
                                if (convertedEntity == null || EntityCopyHelper.GetValue(convertedEntity, TagIdProperty) is not int)
                                    continue;

                                ((IDictionary<string, object>)convertedEntity)[NewItemTagIdProperty] = tagId;

                                this.m_availableTags.Add(convEntity);

                                this.m_assignedTags.Add(convertedEntity);
                            }
                        }
                        else
                        {
                            //What happended?
                            Logging.WriteError(Strings.ERR_Data_EntityProperty_Tag_Available);
                        }
                    }
                }
            }

            // Iterates over a copy because entries are removed from the set inside the loop.
            foreach (var t in m_assignedTags.ToArray())
            {
                int? assignedId = EntityCopyHelper.GetValue(t, IdProperty) as int?;

                if (!assignedId.HasValue
                    || !ccont.ItemList.Any(e => EntityCopyHelper.GetValue(e, IdProperty) is int e_id && assignedId.Value == e_id))
                {
                    m_assignedTags.Remove(t);

                    // Only a positive resolved tag id can match an available tag, so an item
                    // without a usable tag id removes just its assignment.
                    var tt = m_availableTags.FirstOrDefault(at => (this.GetTagId(t) is int orgId && orgId > 0) ? EntityCopyHelper.GetValue(at, IdProperty) is int i && orgId == i : false);
                    if (tt != null)
                    {
                        // Server-side tags stay available; only a locally created tag is dropped
                        // together with its recorded action and its last pending entity action.
                        if (!(EntityCopyHelper.GetValue(tt, ServerSideProperty) is string ssp && string.Equals(ssp, bool.TrueString, StringComparison.OrdinalIgnoreCase)))
                        {
                            m_availableTags.Remove(tt);
                            if (assignedId.HasValue)
                            {
                                m_executedActions.Remove(assignedId.Value);
                                var act = ccont?.EntityActions?.LastOrDefault(eu => eu.Id == assignedId);
                                if (act != null)
                                {
                                    ccont.EntityActions.Remove(act);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the assigned & availabe tags to display them during edits.
        /// </summary>
        private void UpdateTagDisplay()
        {
            if (IsDisposed)
                return;

            // Resolved tag ids of all assignments, taken before the lists change; nulls are kept
            // when an id cannot be resolved.
            HashSet<int?> localAssignedIds = new HashSet<int?>(this.m_assignedTags?.Select(a => GetTagId(a)) ?? System.Array.Empty<int?>());
            // Run at every exit: refreshes the permission properties and, once tags are loaded,
            // sets AdditionalTagsAvailable from the three conditions in the expression, in order.
            Action additionalTagUpdates = () =>
            {
                this.UpdatePermissions();

                if (TagsLoaded)
                    this.AdditionalTagsAvailable = localAssignedIds.Any() || !this.m_availableTags.Any()
                    || (this.m_availableTags?.Any(a => !localAssignedIds.Contains(EntityCopyHelper.GetValue(a, this.IdProperty) as int?)) == true);
            };

            if (!(this.m_assignedTags?.Any() ?? false) && !(this.m_availableTags?.Any() ?? false))
            {
                //Failed grid initialisation
                this.AvailableTags = null;
                this.AssignedTags = null;
                additionalTagUpdates();
                return;
            }

            // From here the bound lists are updated in place rather than replaced, keeping the
            // view's selection stable.
            if (this.AvailableTags == null)
                this.AvailableTags = new ObservableCollection<ExpandoObject>();

            if (this.AssignedTags == null)
                this.AssignedTags = new List<ExpandoObject>();

            //Remove old
            foreach (var ot in this.AvailableTags.ToArray().Where(at => !this.m_availableTags.Contains(at)))
                this.AvailableTags.Remove(ot);

            //Add new
            foreach (var nt in this.m_availableTags.Where(at => !this.AvailableTags.Contains(at)))
                this.AvailableTags.Add(nt);

            //Second list for AssignedTags to ensure, that only a new object will update the target list view and no corruption can be seen
            var tmpAssignedTags = new List<ExpandoObject>();
            ExpandoObject newEntry = null;
            foreach (var assignedTag in this.m_assignedTags)
            {
                // Each assignment is shown as the matching available tag object, so the editor's
                // selected items are the same instances as its choices.
                int? tagId = this.GetTagId(assignedTag);
                if (tagId is int i)
                {
                    newEntry = this.GetAvailableTagById(i);
                    if (newEntry != null)
                    {
                        if (!tmpAssignedTags.Contains(newEntry))
                            tmpAssignedTags.Add(newEntry);
                    }
                    else
                    {
                        if (EntityCopyHelper.GetValue(assignedTag, IdProperty) is int j)
                        {
                            // A saved item whose tag is missing from the available list is shown
                            // through a placeholder tag. The placeholder carries its id, its name
                            // from the item's tag name column and its server-side marker, and is
                            // added to both lists.
                            if (j > 0)
                            {
                                ExpandoObject emptyExpando = new ExpandoObject();
                                ((IDictionary<string, object>)emptyExpando)[IdProperty] = i;
                                ((IDictionary<string, object>)emptyExpando)[TagFieldName] = EntityCopyHelper.GetValue(assignedTag, MgmtEditDialogTagModel.TagNameColumnName);
                                ((IDictionary<string, object>)emptyExpando)[ServerSideProperty] = EntityCopyHelper.GetValue(assignedTag, ServerSideProperty);

                                if (!AvailableTags.Contains(emptyExpando))
                                    AvailableTags.Add(emptyExpando);

                                if (!tmpAssignedTags.Contains(emptyExpando))
                                    tmpAssignedTags.Add(emptyExpando);
                            }
                            else
                            {
                                // An unsaved item whose tag is gone is dropped by forgetting its
                                // recorded action and removing its last pending entity action from
                                // the container.
                                m_executedActions.Remove(j);
                                var act = this.m_parent.ChangesContainer?.EntityActions?.LastOrDefault(eu => eu.Id == j);
                                if (act != null)
                                {
                                    this.m_parent.ChangesContainer.EntityActions.Remove(act);
                                }
                            }
                        }
                    }
                }
            }

            // Replaces the bound list only when some member was added or removed, in either
            // direction.
            if (tmpAssignedTags.Any(a => !this.AssignedTags.Contains(a)) || this.AssignedTags.Any(a => !tmpAssignedTags.Contains(a)))
                this.AssignedTags = tmpAssignedTags;

            additionalTagUpdates();
        }

        [Command]
        public void UpdateTagDisplay(DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            // Queued, so the editor's old and new values are read when the queue reaches this
            // action.
            PerformExclusive(() => UpdateTagDisplayInt(e));
        }

        /// <summary>
        /// Picks the case by list sizes. A longer new list means an addition, so old [A] and new
        /// [A,B] adds B. A longer old list means a removal. Equal sizes change nothing but still
        /// refresh local tags.
        /// </summary>
        private void UpdateTagDisplayInt(DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            if (!m_initComplete)
                return;

            var oldValue = e.OldValue as IList;
            var newValue = e.NewValue as IList;
            var expandedTagsToAdd = new List<ExpandoObject>();

            if (oldValue == null && newValue == null)
                return;

            // Case 1: Add tag
            if (oldValue == null || oldValue.Count < (newValue?.Count ?? 0))
            {
                foreach (var numTag in newValue)
                {
                    // Each entry in the new list but not the old one goes to AddTag. The first
                    // failure cancels the edit and stops the loop.
                    if (!(oldValue?.Contains(numTag) ?? false) && numTag is ExpandoObject exp && !AddTag(exp))
                    {
                        e.IsCancel = true;

                        foreach (var tta in expandedTagsToAdd)
                            RemoveTag(tta);

                        break;
                    }
                }

                //Locally saved tags must be updated
                RefreshLocalTags();
                return;
            }

            // Case 2: Remove tag
            if (newValue == null || (oldValue?.Count ?? 0) > newValue.Count)
            {
                // With nothing assigned there is nothing to remove, and the refresh of local tags
                // is skipped too.
                if (!(this.m_assignedTags?.Any() == true))
                    return;

                var expandedTagsToRemove = new List<ExpandoObject>();
                foreach (var oldTag in oldValue)
                {
                    if (!(newValue?.Contains(oldTag) ?? false) && oldTag is ExpandoObject exp)
                    {
                        // Apparently we got a tag id and not the complete expando object
                        if (EntityCopyHelper.GetValue(exp, IdProperty) is int tid)
                            expandedTagsToRemove.AddRange(this.m_assignedTags.Where(a => this.GetTagId(a) is int otagId && otagId == tid));
                    }
                }

                foreach (var tag in expandedTagsToRemove)
                {
                    // The first failed removal cancels the edit and stops the loop; removals
                    // already done are kept.
                    if (!RemoveTag(tag))
                    {
                        e.IsCancel = true;

                        foreach (var tta in expandedTagsToAdd)
                            AddTag(tta);

                        break;
                    }
                }
            }

            //Locally saved tags must be updated
            RefreshLocalTags();
        }

        [Command]
        public void TagCreation(DevExpress.Xpf.Editors.ProcessNewValueEventArgs e)
        {
            // Marked handled before queueing, because the queued creation may run after this
            // handler returns.
            e.Handled = true;
            PerformExclusive(() =>
            {
                if (this.CreateTag(e.DisplayText))
                {
                    // Outside local mode RefreshLocalTags does nothing.
                    this.RefreshLocalTags();
                }
            });
        }

        /// <summary>
        /// Adds a tag to the owner Entity.
        /// </summary>
        private bool AddTag(ExpandoObject newTag)
        {
            if (!CanAddTag(newTag))
                return false;

            // The parent's default create action builds a model whose reference field named
            // TagTableName is set to the tag's id and then saved. True is returned only after that
            // save.
            ERPViewAction addAction = null;
            try
            {
                addAction = this.m_parent?.ViewActions?.GetDefaultCreateAction(this.m_parent.Parent.Addon);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            if (addAction == null)
            {
                Logging.WriteError(Strings.ERR_EntityProperty_Tag_AddFail);
                return false;
            }

            // The create model is disposed on every path, including the early return after a save.
            using (var addModel = this.m_parent.GetModel(addAction, isCreate: true, noAsyncLoad: true))
            {
                var refModel = addModel.FieldList?
                                        .Where(f => f.DataType == ERPDataType.Reference && this.TagTableName.Equals(f.FieldName))
                                        .FirstOrDefault() as EntityReferencePropertyModel;

                if (refModel != null)
                {
                    try
                    {
                        if (EntityCopyHelper.GetValue(newTag, IdProperty) is int id)
                        {
                            //For assoc-based refernce models, the EntityChangesContainer of tag references need to be updated, in case the reference action is executed first.
                            refModel.ValueId = id;

                            addModel.PerformSave(false);
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteError(Strings.ERR_EntityProperty_Tag_Available_UpdateFail, ex);
                    }
                }

                // Reached when no matching reference field exists, the tag's id is not an int, or
                // setting the value or saving threw.
                Logging.WriteError(Strings.ERR_EntityProperty_Tag_Add, TagFieldName ?? nameof(TagFieldName));
            }

            return false;
        }

        private bool CanAddTag(ExpandoObject newTag)
        {
            // The tag must be an element of the available set. ExpandoObject has no value
            // equality, so only the same instance counts. Its id must also not already be
            // assigned, and tags must be addable at all.
            if (m_availableTags?.Contains(newTag) != true
              || (EntityCopyHelper.GetValue(newTag, IdProperty) is int id && m_assignedTags.Any(at => GetTagId(at) is int atId && atId == id)))
                return false;

            return CanAddTags;
        }

        /// <summary>
        /// Remove a tag from the owner Entity.
        /// </summary>
        private bool RemoveTag(ExpandoObject tagToRemove)
        {
            // True only after DoDelete returns without throwing; every refusal or exception logs
            // and returns false.
            if (!CanRemoveTag(tagToRemove))
                return false;

            ERPViewAction delAction = null;
            try
            {
                delAction = this.m_parent?.ViewActions?.GetDeleteAction();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            if (delAction == null)
            {
                Logging.WriteError(Strings.ERR_EntityProperty_Tag_RemoveFail);
                return false;
            }

            try
            {
                if (!this.m_parent.CanDelete(delAction, tagToRemove))
                {
                    Logging.WriteError(Strings.ERR_EntityProperty_Tag_Remove);
                    return false;
                }

                this.m_parent.DoDelete(delAction, tagToRemove);

                return true;
            }
            catch (Exception ex)
            {
                Logging.WriteError(Strings.ERR_EntityProperty_Tag_Remove, ex);
                return false;
            }
        }

        private bool CanRemoveTag(ExpandoObject tagToRemove)
        {
            if (tagToRemove == null)
                return false;

            // The tag must be a container item from the assigned set, not a displayed tag object;
            // CanRemoveDisplayedTag does that mapping.
            if (!this.m_assignedTags.Contains(tagToRemove))
                return false;

            if (this.m_parent.IsReadOnly)
                return false;

            var delAction = this.m_parent?.ViewActions?.GetDeleteAction();
            
            if (delAction == null)
                return false;

            return this.m_parent.CanDelete(delAction, tagToRemove);
        }

        public bool CanRemoveDisplayedTag(ExpandoObject tagToRemove)
        {
            // Maps a displayed tag to the first assigned item whose resolved tag id matches,
            // unsaved items included. A displayed tag with a non-int id, or with no match, cannot
            // be removed.
            ExpandoObject convertedTag = null;
            if (EntityCopyHelper.GetValue(tagToRemove, IdProperty) is int toRemoveId)
            {
                // different tag is convenient to work with in case of unsaved changes, and most error conditions
                convertedTag = this.m_assignedTags.FirstOrDefault(a => this.GetTagId(a) is int id && id == toRemoveId);
            }

            if (convertedTag == null)
                return false;

            return CanRemoveTag(convertedTag);
        }

        /// <summary>
        /// Goes through nested models. The parent's default create action leads to the reference
        /// field named TagTableName, and that field's own default create action leads to a model
        /// for a new tag. The name is written into its TagFieldName property, and the result is
        /// true only when both saves pass.
        /// </summary>
        private bool CreateTag(string tagName)
        {
            if (!CanCreateTag(tagName))
                return false;

            try
            {
                using (var model = m_parent?.GetModel(this.m_parent.ViewActions.GetDefaultCreateAction(this.m_parent.Parent.Addon), isCreate: true, noAsyncLoad: true))
                using (var refModel = model?.FieldList?.Where(f => f.DataType == ERPDataType.Reference && TagTableName.Equals(f.FieldName))
                                .FirstOrDefault() as EntityReferencePropertyModel)
                {
                    ERPViewAction addAction = null;
                    try
                    {
                        addAction = refModel?.ViewActions?.GetDefaultCreateAction(refModel.Addon);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }

                    if (addAction == null)
                    {
                        Logging.WriteError(Strings.ERR_EntityProperty_Tag_AddFail);
                        return false;
                    }

                    // Both inner models are disposed when this block ends, on success or failure.
                    using (var refModelAdd = refModel.GetModel(addAction, isCreate: true, noAsyncLoad: true))
                    using (var nameRef = refModelAdd.FieldList.Where(f => TagFieldName.Equals(f.FieldName)).FirstOrDefault())
                    {
                        // The name can be set only when the field is a string property.
                        if (nameRef is PrimitiveProperty<ERPEntityStringProperty, string> stringRef)
                        {
                            stringRef.SetPropertyValue(tagName);
                        }
                        else
                        {
                            // is not supposed to happen ever 
                            Logging.WriteError(Strings.ERR_EntityInit_NameEditableMissing);
                            return false;
                        }

                        // The new tag is saved before the parent's create model, so the tag exists
                        // when the assignment referencing it is saved.
                        refModelAdd.PerformSave(false);
                        model.PerformSave(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteError(Strings.ERR_EntityInit_Tag_Add, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The name must not be blank, must not equal an existing available tag name exactly, and
        /// tags must be addable. With "Red" present, "Red" is refused while "red" is allowed.
        /// </summary>
        private bool CanCreateTag(string tagName)
        {
            if (string.IsNullOrWhiteSpace(tagName))
                return false;

            foreach (ExpandoObject at in m_availableTags)
            {
                if ((EntityCopyHelper.GetValue(at, TagFieldName) is string atNamn) && (tagName.Equals(atNamn)))
                    return false;
            }

            return CanAddTags;
        }
        #endregion

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // IsDisposed is set first, so queued actions, notifications and parent events arriving
            // later do nothing.
            if (!this.IsDisposed)
            {
                this.IsDisposed = true;
                if (disposing)
                {
                    // Handlers are detached and listening stops only on the disposing path.
                    EntityPropertyList.RemoveHandler(this.m_parent, nameof(INotifyPropertyChanged.PropertyChanged), new EventHandler<PropertyChangedEventArgs>(ParentPropertyChanged));
                    StopTagTableListen();
                }
            }
        }

        public void Dispose()
        {
            // Dieser Code darf nicht geändert werden. Fügen Sie Bereinigungscode in der Methode "Dispose(bool disposing)" ein.
            Dispose(disposing: true);
        }
        #endregion
    }
}
