#nullable enable
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Internal Model to toggle changes between local and server mode per container
    /// </summary>
    internal class EntityChangesContainer : ViewModelBase
    {
        /// <summary>
        /// Once the container started from restored actions, this flag alone decides
        /// HasEntityChanges; SetHasChanged is the only thing that sets it.
        /// </summary>
        private bool m_hasChanges = false;
        private bool m_hasInitialChanges = false;
        private Task<bool>? m_refreshTask = null;
        private IQueryable m_queryable;
        /// <summary>
        /// stores all entity changes
        /// </summary>
        public List<ERPEntity> EntityActions { get; } = [];
        /// <summary>
        /// Contains a list of Expanovos represent the current items
        /// </summary>
        public ObservableBindingList<ExpandoObject> ItemList { get; set; } = [];
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public EntityChangesContainer(IChangesContainerParent parent)
        {
            Parent = parent;
            ItemList.AddingNew += AddingNew;
        }
        /// <summary>
        /// Connected Parent to receive information about entities
        /// </summary>
        public IChangesContainerParent Parent { get; private set; }
        /// <summary>
        /// shows loclaly added entities too
        /// </summary>
        public bool IsLocalMode { get; set; }
        /// <summary>
        /// shows if any entity has changed
        /// </summary>
        public bool HasEntityChanges
        {
            get
            {
                // After InitialRestoreActions kept any action, the action count no longer counts
                // as a change, so restored actions on their own do not show up as pending edits.
                if (m_hasInitialChanges)
                {
                    return m_hasChanges;
                }
                return EntityActions.Count() > 0;
            }
        }
        /// <summary>
        /// loads the initial enties without causing detectable changes
        /// </summary>
        /// <param name="entities"></param>
        public void InitialRestoreActions(IEnumerable<ERPEntity>? entities)
        {
            EntityActions.Clear();
            if (entities != null)
            {
                // New ids start one below the smallest id present, or below zero if none is
                // negative. For ids 5, -2 and 7, newIdInt is -2 and then -3, so the first
                // reassigned insert gets -3 and the next -4.
                int newIdInt = Math.Min(0, entities.Count() > 0 ? entities.Min(x => x.Id) : 0);
                --newIdInt;
                foreach (ERPEntity erpEntity in entities)
                {
                    if (erpEntity.State == EntityState.Unchanged)
                    {
                        continue;
                    }
                    // Inserted entities with a non-negative id get a fresh negative id so they
                    // cannot collide with server rows, which the code treats as having ids of zero
                    // or more.
                    if (erpEntity.State == EntityState.Inserted && erpEntity.Id >= 0)
                    {
                        erpEntity.Id = newIdInt--;
                    }
                    // When ids repeat, only the first entity with that id is kept.
                    if (!EntityActions.Any(x => x.Id == erpEntity.Id))
                    {
                        EntityActions.Add(erpEntity);
                    }
                }
            }
            // This has to come after the loop, because it depends on how many actions survived the
            // filter.
            m_hasInitialChanges = EntityActions.Count > 0;
            m_hasChanges = false;
        }

        private void AddingNew(object? sender, AddingNewEventArgs e)
        {
            var value = new ExpandoObject();
            var values = (IDictionary<string, object>)value;
            // int.MinValue marks a row added through the grid that has no entity id yet; it lies
            // below every id that InitialRestoreActions hands out.
            values[ERPViewInfo.cBasisTableFullColumnName] = int.MinValue;
            foreach(var item in Parent.Field.ViewInfo.ViewColumns)
            {
                values[item.FieldName] = null;
            }
            e.NewObject = value;
        }
        /// <summary>
        /// Mark the container as changed
        /// </summary>
        public void SetHasChanged()
        {
            m_hasChanges = true;
        }
        /// <summary>
        /// Refresh the local data if IsLocalMode is set
        /// </summary>
        /// <param name="postRefresh"></param>
        /// <returns></returns>
        public Task<bool> RefreshLocalData(Action<IEnumerable<ERPViewEntity>>? postRefresh = null)
        {
            // The task is stored so that GetObjectById and WaitForUpdate can wait for the most
            // recent refresh.
            m_refreshTask = RefreshLocalDataInt(postRefresh);
            return m_refreshTask;
        }
        /// <summary>
        /// internal refresh method, executes in the background
        /// </summary>
        /// <param name="postRefresh"></param>
        /// <returns></returns>
        private Task<bool> RefreshLocalDataInt(Action<IEnumerable<ERPViewEntity>>? postRefresh)
        {
            if (!IsLocalMode)
            {
                return Task.FromResult(true);
            }
            // This is checked only after local mode is known to be on. For read-only entities the
            // result is false and the list is left as it is.
            if (Parent?.Model?.IsReadOnlyEntity ?? false)
            {
                // read-only entities are not refreshed, their data stays unmodified
                return Task.FromResult(false);
            }
            Exception? unhandledException = null;
            try
            {
                List<ERPViewEntity> viewItems = [.. Parent.Addon.DataCache.GetData(Parent.ViewActions.CacheInfo, Parent.Field.ViewInfo, Parent.ViewActions.ViewRef)];
                // new or changed items
                foreach (IGrouping<int?, ERPEntity> entities in EntityActions.Where(a => a.State == EntityState.Inserted || a.State == EntityState.Updated)
                                                                             .GroupBy(a => a.ActionReference ?? a.ReferenceChangeReference))
                {
                    try
                    {
                        var newData = Parent.Addon.ERPConnection.GetViewPreviewEntities(Parent.Field.ViewInfo, entities.Key!.Value, [.. entities]);
                        foreach (var item in newData)
                        {
                            // A preview row replaces the cached row with the same id, so the
                            // cached row does not show up twice.
                            viewItems.RemoveAll(x => x.__Id == item.__Id);
                            viewItems.Add(item);
                        }
                    }
                    catch (ERPException e) when (e.Type == RequestResultType.EntityId)
                    {
                        // remove elements that are gone
                        foreach (ERPEntity erpEntity in entities.ToArray())
                        {
                            // When the server reports an EntityId error, any non-insert action
                            // whose id is not present in the current view rows is dropped. The
                            // exception is kept so it can be rethrown after the refresh.
                            if (erpEntity.State != EntityState.Inserted && !viewItems.Any(x => x.__Id == erpEntity.Id))
                            {
                                EntityActions.Remove(erpEntity);
                            }
                        }
                        unhandledException = e;
                    }
                }
                // remove deleted items
                foreach (var key in EntityActions.Where(x => x.State == EntityState.Deleted))
                {                    
                    viewItems.RemoveAll(x => x.__Id == key.Id);
                }
                // remove Referencedelted items
                foreach (var key in EntityActions.Where(a => a.State == EntityState.Updated && a.ReferenceState == EntityRefenceState.Deleted))
                {
                    viewItems.RemoveAll(x => x.__Id == key.Id);
                }
                // ItemList is bound to the UI, so when this runs off the UI thread it has to be
                // updated through the dispatcher. That path returns the dispatcher task, and
                // postRefresh runs there too.
                if(Parent.Dispatcher != null && !Parent.Dispatcher.CheckAccess())
                {
                    return Parent.Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            RefreshItems(viewItems);
                            postRefresh?.Invoke(viewItems);
                            return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }).Task;
                }
                else
                {
                    RefreshItems(viewItems);
                    postRefresh?.Invoke(viewItems);
                }
                return Task.FromResult(true);
            }
            catch
            {
                return Task.FromResult(false);
            }
            finally
            {
                // A stored EntityId error is rethrown from finally, which overrides the true or
                // false result already produced. Callers therefore see the exception even though
                // the other items were refreshed.
                if (unhandledException != null)
                {
                    throw unhandledException!;
                }
            }
        }

        private void RefreshItems(IEnumerable<ERPViewEntity> viewItems)
        {
            if (Parent != null)
            {
                // UpdatingItems tells the parent to treat the list edits below as a reload and not
                // as user changes. The finally block always resets it.
                Parent.UpdatingItems = true;
            }
            try
            {
                // The loop runs backwards so that RemoveAt does not shift indexes that are still
                // to be visited.
                for (int i = ItemList.Count - 1; i >= 0; i--)
                {
                    ExpandoObject item = ItemList[i];
                    var expandoId = GetValue<int>(item, ERPViewInfo.cBasisTableFullColumnName);
                    if(!viewItems.Any(a => a.__Id == expandoId))
                    {
                        ItemList.RemoveAt(i);
                    }
                } 
                foreach (var viewItem in viewItems)
                {
                    // Rows that already exist are updated in place and not replaced, so bindings
                    // and selection keep their objects.
                    var obj = ItemList.FirstOrDefault(a => GetValue<int>(a, ERPViewInfo.cBasisTableFullColumnName) == viewItem.__Id);
                    if (obj != null)
                    {
                        UpdateExpando(obj, viewItem);
                    }
                    else
                    {
                        obj = ConvertToExpando(viewItem);
                        ItemList.Add(obj);
                    }
                }
            }
            finally
            {
                if (Parent != null)
                {
                    Parent.UpdatingItems = false;
                }
            }
        }
        /// <summary>
        /// converts a viewitem into an expando object
        /// </summary>
        /// <param name="e">Viewentity to convert</param>
        /// <returns></returns>
        public ExpandoObject ConvertToExpando(ERPViewEntity e)
        {
            dynamic value = new ExpandoObject();
            var values = (IDictionary<string, object?>)value;
            // The key set here must be the same one that RefreshItems and GetObjectById use to
            // find rows.
            values[ERPViewInfo.cBasisTableFullColumnName] = e.__Id;
            values[ERPViewInfo.cPermissionDenied] = e.__PermissionDenied;
            foreach (var item in Parent.Field.ViewInfo.ViewColumns)
            {
                values[item.FieldName] = GetValue(e, item.FieldName);
            }
            return value;
        }
        /// <summary>
        /// converts an entity into an expando object
        /// especially helpfull for new entities
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public ExpandoObject ConvertToExpando(ERPEntity e)
        {
            dynamic value = new ExpandoObject();
            var values = (IDictionary<string, object?>)value;
            values[ERPViewInfo.cBasisTableFullColumnName] = e.Id;
            values[ERPViewInfo.cPermissionDenied] = false;
            if (e.Properties != null)
            {
                foreach (ERPEntityPropertyBase prop in e.Properties)
                {
                    values[prop.FieldName] = prop.GetValueAsObject();
                }
            }
            return value;
        }

        private object? GetValue(object entity, string field)
        {            
            var propertyInfo = entity.GetType().GetProperty(field);
            if (propertyInfo == null)
            {
                return null;
            }
            return propertyInfo.GetValue(entity);
        }
        /// <summary>
        /// simple work around for the annoiness of the GetValue method
        /// reduces it to a single argument
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static T? GetValue<T>(object entity, string field)
        {
            if(entity == null)
            {
                return default;
            }
            else if(entity is ExpandoObject)
            {                
                var dict = entity as IDictionary<string, object>;
                if (dict!.ContainsKey(field))
                {
                    // The cast fails when the stored value is not a T, for example when it is null
                    // and T is int.
                    return (T)dict[field];
                }
                else
                {
                    return default;
                }
            }
            else
            {
                var propertyInfo = entity.GetType().GetProperty(field);
                if (propertyInfo == null)
                {
                    // Plain objects must have the property; only expandos return the default value
                    // for a missing field.
                    throw new Exception("No property" + field + " Found on entity " + entity.GetType().Name + ".");
                }
                return (T)propertyInfo.GetValue(entity)!;
            }
            
        }
        /// <summary>
        /// Updates an expando object, takes a viewentity as new values
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        public void UpdateExpando(ExpandoObject obj, ERPViewEntity e)
        {
            dynamic value = obj;
            var values = (IDictionary<string, object>)value;
            // The id is written only when it differs, to avoid a needless change notification.
            if (!values.TryGetValue(ERPViewInfo.cBasisTableFullColumnName, out var val) || !e.__Id.Equals(val))
            {
                values[ERPViewInfo.cBasisTableFullColumnName] = e.__Id;
            }

            foreach (var item in Parent.Field.ViewInfo.ViewColumns)
            {
                var currVal = GetValue(e, item.FieldName);
                if (values.TryGetValue(item.FieldName, out var existingValue))
                {
                    // A value is skipped only when both sides are non-null and equal. A new value
                    // of null is always written.
                    if (currVal?.Equals(existingValue) ?? false)
                    {
                        continue;
                    }
                }
                values[item.FieldName] = currVal;
            }
        }
        /// <summary>
        /// searches for an item in the itemlist by id, for better perfomance it will be querered, but that needs a fresh itemlist
        /// if not inside the background refreshthread, it can be skipped to save some time
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ExpandoObject? GetObjectById(int id)
        {
            int id_ = id;
            // The local list is used only after a refresh. That refresh must either be done
            // already, or the caller must be off the UI thread, because waiting on the UI thread
            // would block a refresh that runs through the dispatcher. In every other case the
            // server queryable is queried.
            if (IsLocalMode && m_refreshTask != null && (m_refreshTask.IsCompleted || Parent.Dispatcher == null || !Parent.Dispatcher.CheckAccess()))
            {
                while (m_refreshTask?.IsCompleted == false)
                {
                    // The wait uses 100 ms steps, and the condition is checked again each time
                    // because m_refreshTask can be replaced by a newer refresh.
                    m_refreshTask.Wait(100);
                }
                return ItemList.FirstOrDefault(a => GetValue<int>(a, ERPViewInfo.cBasisTableFullColumnName) == id_);
            }
            foreach (object item in Queryable.Where(ERPViewInfo.cBasisTableFullColumnName, id_))
            {
                if (item is ERPViewEntity viewEntity)
                {
                    return ConvertToExpando(viewEntity);
                }
            }
            return null;
        }
        /// <summary>
        /// returns an queryable representing the itemlist
        /// </summary>
        public IQueryable Queryable
        {
            get
            {
                // The queryable is built lazily, once per container, and reused afterwards.
                if (m_queryable == null)
                {
                    m_queryable = Parent.Addon.ERPConnection.GetViewQuerable(Parent.Field.ViewInfo, Parent.ViewActions.ViewRef).Queryable;
                }
                return m_queryable;
            }
        }
        /// <summary>
        /// waits for the data to be updated correctly
        /// </summary>
        public void WaitForUpdate()
        {
            if (m_refreshTask?.IsCompleted == false)
            {
                // WaitDispatcherTask is used here in place of a plain Wait.
                m_refreshTask.WaitDispatcherTask();
            }
        }
    }
}
