/*
 * Backs a dialog field that holds a list of referenced ERP entities, with local edits tracked in
 * an EntityChangesContainer. ReloadInt seeds the container from the bound property, and Apply
 * writes the container's entity actions back onto an entity and marks it changed. CanDelete and
 * DoDelete handle deleting or unlinking the selected rows: rows with a non-positive Ref are
 * dropped locally, while the others are locked, saved through an
 * EntityReferencePropertyEntityContainer and removed from the item list. IsSet and
 * GetReferencedObjects read the current list from one of three sources: the unchanged property,
 * the local item list, or a server query.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Dynamic;
using MelnoTec.ERP.Util;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    class EntityExtReferenceValueModel : EntityReferenceValueModelBase, IExtReferenceValueModel
    {
        /// <summary>
        /// The container is assigned before Reload is called, because ReloadInt dereferences
        /// ChangesContainer without a null check.
        /// </summary>
        public EntityExtReferenceValueModel(EntityValueContainer parent, ERPDialogField field) : base(parent, field)
        {
            ChangesContainer = new(this);
            Reload();
        }

        public override EntityChangesContainer ChangesContainer { get; protected set; }
        public override void ReloadInt()
        {
            // Passes null to the container when no property is bound.
            ChangesContainer.InitialRestoreActions(Property?.Entities);
        }

        /// <summary>
        /// Only entity changes recorded in the container count as changes to this value.
        /// </summary>
        public override bool HasChanges => ChangesContainer.HasEntityChanges;

        /// <summary>
        /// Never null: when no property is bound, a fresh empty collection is returned on every
        /// read.
        /// </summary>
        public IEnumerable<ERPEntity> Entities => Property?.Entities ?? new ObservableCollection<ERPEntity>();

        /// <summary>
        /// The comparison with true turns a missing property into false.
        /// </summary>
        public bool ContainsRefEntities => Property?.ContainsRefEntities == true;

        /// <summary>
        /// Invalid or read-only values are skipped. First throws if the entity has no property with
        /// this field name. The property's list is replaced by a copy of the container's actions,
        /// and only an Unchanged entity with at least one action is switched to Changed; other
        /// states are left as they are.
        /// </summary>
        public override void Apply(ERPEntity entity, bool isFirst)
        {
            if (IsValid && !IsReadOnly)
            {
                var entityProperty = entity.GetProperties<ERPEntityEntityProperty>(Field.FieldName).First();
                entityProperty.Entities = new(ChangesContainer.EntityActions);

                if (ChangesContainer.EntityActions.Count > 0 && entity.State == EntityState.Unchanged)
                {
                    entity.State = EntityState.Changed;
                }
            }
        }

        public override void SetEntityValue(ExpandoObject dst)
        {
            // ExpandoObject implements IDictionary<string, object>, so the field name can be used
            // as a dynamic member key.
            var expando = (IDictionary<string, object>)dst;
            if (IsValid)
            {
                // Scripts get the referenced objects in legacy mode; an invalid value is exposed
                // as null.
                expando[Field.FieldName] = new JSListWrapper<JSEntityExpandoWrapper>(GetReferencedObjects(true));
            }
            else
            {
                expando[Field.FieldName] = null;
            }
        }

        /// <summary>
        /// A read-only value is still editable when the view allows direct editing.
        /// </summary>
        public bool IsEditable => !IsReadOnly || Field.ViewInfo.DirectEdit;

        public bool CanDelete(ERPViewAction action, params ExpandoObject[] items)
        {
            // When items is null, refs stays null, but the condition below short-circuits before
            // refs is used.
            var refs = items?.Select(a => a.GetValue<int>("Ref")).ToArray();
            // Deletion is refused when the model reports any selected Ref as lying on the entity
            // path of this view's source.
            return IsEditable
                && items != null
                && items.Length > 0
                && action != null
                && !ChangesContainer.Parent.Model.IsEntityInPath(ViewActions.SourceId, refs);
        }

        /// <summary>
        /// Returns silently when CanDelete fails. The work is marshalled onto the dispatcher's
        /// thread when called from another thread, and with no dispatcher it runs inline. The
        /// success flag of the internal call is discarded.
        /// </summary>
        public void DoDelete(ERPViewAction action, params ExpandoObject[] items)
        {
            if (!CanDelete(action, items))
            {
                return;
            }

            var dispatcher = ChangesContainer.Parent.Dispatcher;
            if (dispatcher?.CheckAccess() == false)
            {
                dispatcher.Invoke(() => DoDeleteInternal(action, items));
            }
            else
            {
                DoDeleteInternal(action, items);
            }
        }

        /// <summary>
        /// Action types other than entity delete and reference removal return false without
        /// touching anything.
        /// </summary>
        private bool DoDeleteInternal(ERPViewAction action, ExpandoObject[] items)
        {
            if (action.ActionType == ERPActionType.DeleteEntity)
            {
                return DoDeleteEntities(items);
            }
            else if (action.ActionType == ERPActionType.RemoveReference)
            {
                return DoRemoveReference(items);
            }
            else
            {
                return false;
            }
        }

        private bool DoRemoveReference(ExpandoObject[] items)
        {
            Action action = null;
            try
            {
                // If no remove-reference target exists, the cast throws; the catch below then
                // reports that as an error.
                var entityRef = (int)ViewActionHelper.GetRemoveReferenceRef(ViewActions)!;
                var deleteList = new List<ExpandoObject>();
                var refList = new List<int>();

                // In local mode, rows with Ref <= 0 are removed from the container's actions and
                // item list without locking or saving. For example, refs -1 and 42 leave only 42
                // for the server path. Outside local mode every Ref goes on, and deleteList stays
                // empty.
                if (ChangesContainer.IsLocalMode)
                {
                    foreach (var item in items)
                    {
                        var objRef = item.GetValue<int>("Ref");
                        if (objRef <= 0)
                        {
                            ChangesContainer.EntityActions.RemoveAll(a => a.Id == objRef);
                            ChangesContainer.ItemList.Remove(item);
                            continue;
                        }

                        refList.Add(objRef);
                        deleteList.Add(item);
                    }
                }
                else
                {
                    refList.AddRange(items.Select(a => a.GetValue<int>("Ref")));
                }

                // If every row was local, nothing is locked or saved and the method still reports
                // success.
                if (refList.Any())
                {
                    try
                    {
                        // A LockFailed error becomes a message including its sub-message, and any
                        // other failure becomes a generic lock message. Both are then handled by
                        // the outer catch.
                        Parent.Model.EntityLockDict.AcquireLock(entityRef, ViewActions.SourceId, refList.ToArray());
                    }
                    catch (ERPException ex) when (ex.Type == RequestResultType.LockFailed)
                    {
                        throw new Exception(tr._("Der Datensatz wird bereits bearbeitet: {0}", ex.SubMessage), ex);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(tr._("Der Datensatz konnte nicht gesperrt werden: {0}", ex.Unwrap().Message), ex);
                    }

                    if (Field.ViewInfo.DirectEdit)
                    {
                        // With direct editing, the lock is released in the finally block after
                        // saving, or after a failed save as well, since the delegate is set first.
                        // Without direct editing this method never releases it.
                        action = () => Parent.Model.EntityLockDict.ReleaseLock(entityRef, refList.ToArray());
                    }

                    // Only the reference state of cached entries changes here; the entities are
                    // loaded through the remove-reference action before their reference is changed.
                    var container = new EntityReferencePropertyEntityContainer(this, null, null, changeRefStateOnly: true);
                    // The remove-reference action loads the entities for the selected refs.
                    var entities = container.GetEntites(ViewActionHelper.GetRemoveReferenceAction(ViewActions), refList.ToArray());
                    foreach (var entity in entities)
                    {
                        // Each loaded entity is flagged as changed, with its reference pointed at
                        // the remove-reference target. An existing ActionReference is kept.
                        if (entity.State == EntityState.Unchanged)
                        {
                            entity.State = EntityState.Changed;
                        }
                        entity.ReferenceState = EntityRefenceState.Changed;
                        entity.ReferenceChangeReference = ViewActionHelper.GetRemoveReferenceRef(ViewActions);

                        if (entity.ActionReference == null)
                        {
                            entity.ActionReference = entity.ReferenceChangeReference;
                        }
                    }

                    // Persists the changed references under the remove-reference target's ref.
                    container.SaveEntities(entityRef, entities, null);

                    // Wenn eine DirectEdit-Node aktiv ist, wird das Löschen direkt in der Referenz-Property und
                    // nicht in den lokalen ChangesContainer-Listen verwaltet.
                    // Die lokalen Listen werden von diesem Event nicht angepasst, da das Event
                    // in diesem Fall vom Update _nach_ dem kompletten Speichern ausgelöst wird.
                    if (!Field.ViewInfo.DirectEdit)
                    {
                        foreach (var item in deleteList)
                        {
                            // Only rows with a positive Ref collected in local mode are removed
                            // here.
                            ChangesContainer.ItemList.Remove(item);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The full exception is logged before unwrapping. With a helper service, the
                // message is shown and false is returned. Without one, a new exception carrying
                // the unwrapped message is thrown, and the finally block still runs first.
                Logging.WriteException(ex);
                ex = ex.Unwrap();
                if (ChangesContainer.Parent.Model.HelperService is not null)
                {
                    ChangesContainer.Parent.Model.HelperService.ShowMessage(
                    ex.Message,
                    tr._("Fehler"),
                    DevExpress.Mvvm.MessageButton.OK,
                    DevExpress.Mvvm.MessageIcon.Error);
                }
                else
                {
                    throw new Exception(ex.Message, ex);
                }
                return false;
            }
            finally
            {
                action?.Invoke();
            }
        }

        /// <summary>
        /// Mirrors DoRemoveReference, but marks the entities themselves as deleted. Value throws
        /// when no delete target exists, which is reported through the catch.
        /// </summary>
        private bool DoDeleteEntities(ExpandoObject[] items)
        {
            Action action = null;
            try
            {
                var entityRef = ViewActionHelper.GetDeleteEntityRef(ViewActions).Value;
                var deleteList = new List<ExpandoObject>();
                var refList = new List<int>();

                // Same local split as for reference removal: non-positive refs are discarded
                // locally, and positive ones are locked and saved.
                if (ChangesContainer.IsLocalMode)
                {
                    foreach (var item in items)
                    {
                        var objRef = item.GetValue<int>("Ref");
                        if (objRef <= 0)
                        {
                            ChangesContainer.EntityActions.RemoveAll(a => a.Id == objRef);
                            ChangesContainer.ItemList.Remove(item);
                            continue;
                        }

                        refList.Add(objRef);
                        deleteList.Add(item);
                    }
                }
                else
                {
                    refList.AddRange(items.Select(static a => a.GetValue<int>("Ref")));
                }

                if (refList.Any())
                {
                    try
                    {
                        Parent.Model.EntityLockDict.AcquireLock(entityRef, ViewActions.SourceId, refList.ToArray());
                    }
                    catch (ERPException ex) when (ex.Type == RequestResultType.LockFailed)
                    {
                        throw new Exception(tr._("Der Datensatz wird bereits bearbeitet: {0}", ex.SubMessage), ex);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(tr._("Der Datensatz konnte nicht gesperrt werden: {0}", ex.Unwrap().Message), ex);
                    }
                    if (Field.ViewInfo.DirectEdit)
                    {
                        action = () => Parent.Model.EntityLockDict.ReleaseLock(entityRef, refList.ToArray());
                    }
                    // Unlike the unlink path, the whole entries are cached because no entities are fetched.
                    var container = new EntityReferencePropertyEntityContainer(this, null, null, changeRefStateOnly: false);
                    // Stub entities carrying only the Id, the Deleted state and the delete target
                    // are enough here, so nothing is loaded from the server.
                    var entities = refList.Select(a => new ERPEntity()
                    {
                        Id = a,
                        State = EntityState.Deleted,
                        ActionReference = entityRef
                    }).ToArray();
                    // Persists the deletions under the delete target's ref.
                    container.SaveEntities(entityRef, entities, null);

                    if (!Field.ViewInfo.DirectEdit)
                    {
                        foreach (var item in deleteList)
                        {
                            ChangesContainer.ItemList.Remove(item);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                ex = ex.Unwrap();
                if (ChangesContainer.Parent.Model.HelperService is not null)
                {
                    ChangesContainer.Parent.Model.HelperService.ShowMessage(
                    ex.Message,
                    tr._("Fehler"),
                    DevExpress.Mvvm.MessageButton.OK,
                    DevExpress.Mvvm.MessageIcon.Error);
                }
                else
                {
                    throw new Exception(ex.Message, ex);
                }
                return false;
            }
            finally
            {
                action?.Invoke();
            }
        }

        public override bool IsSet
        {
            get
            {
                // An untouched value that holds ref entities is answered from the property
                // directly, without waiting. Otherwise the container's pending update is awaited
                // and its item list is counted.
                if (!HasChanges && ContainsRefEntities)
                {
                    return Entities?.Any() == true;
                }
                else
                {
                    ChangesContainer.WaitForUpdate();
                    return ChangesContainer.ItemList.Count > 0;
                }
            }
        }

        /// <summary>
        /// The source is chosen in this order: unchanged property entities, then the local item
        /// list after waiting for updates (null if ItemList is null), then a query of the field's
        /// view by ViewRef. legacyMode is passed through to every wrapper.
        /// </summary>
        public IEnumerable<JSEntityExpandoWrapper> GetReferencedObjects(bool legacyMode = false)
        {
            if (!HasChanges && Entities != null && ContainsRefEntities)
            {
                return Entities.Select(a => new JSEntityExpandoWrapper(this, ChangesContainer.ConvertToExpando(a), legacyMode)).ToArray();
            }

            if (ChangesContainer.IsLocalMode)
            {
                ChangesContainer.WaitForUpdate();
                return ChangesContainer.ItemList?.Select(a => new JSEntityExpandoWrapper(this, a, legacyMode)).ToArray();
            }

            // The whole queryable is materialised with ToList before the rows are converted to
            // expando objects.
            return Parent.Addon.ERPConnection.GetViewQuerable(Field.ViewInfo, ViewActions.ViewRef).Queryable
                    .ToList().Select(a => new JSEntityExpandoWrapper(this, ChangesContainer.ConvertToExpando(a), legacyMode)).ToList();
        }
    }
}
