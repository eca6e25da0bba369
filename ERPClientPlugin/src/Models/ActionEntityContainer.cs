/*
 * Base for containers that link a view of entities to dialog actions: a create action and a
 * selection-dependent edit action decide which dialog an entity opens in and whether creating or
 * editing is allowed. Navigation moves the view container's current index, maps each row position
 * to an entity id through a locked position cache, checks an optional per-row condition field, and
 * loads the entity through the connection. Cached ids belong to the current rows, so ResetCache,
 * reached from the data-source-reloaded handler, must run when the rows change. Saving goes
 * through the connection and then has the subclass reload its data source with the saved ids.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal abstract class ActionEntityContainer : IEntityContainer
    {
        private ERPViewAction createAction;
        /// <summary>
        /// Maps the ids of the selected entities to the edit action for that selection; the first
        /// constructor wraps a fixed action in a function that ignores the ids.
        /// </summary>
        private Func<IEnumerable<int>, ERPViewAction> getEditAction;
        /// <summary>
        /// Row position to entity id, with null stored when the row has no readable id; every
        /// access locks the dictionary itself.
        /// </summary>
        private Dictionary<int, int?> idCache = new Dictionary<int, int?>();
        /// <summary>
        /// Set only by the first constructor; with the second one ParentWindow stays null.
        /// </summary>
        private IParentWindow parent;

        public abstract ConnectionAddon Addon
        { get; }

        public ActionEntityContainer(IParentWindow parentWindow, ERPViewAction createAction, ERPViewAction editAction)
        {
            this.parent = parentWindow;
            this.createAction = createAction;
            // The lambda ignores its argument, so every selection yields the same edit action,
            // even when that action is null.
            this.getEditAction = getselectionargs => editAction;
        }

        public ActionEntityContainer(ERPViewAction createAction, Func<IEnumerable<int>, ERPViewAction> getEditAction)
        {
            this.createAction = createAction;
            this.getEditAction = getEditAction;
        }

        public IParentWindow ParentWindow
        {
            get
            {
                return this.parent;
            }
        }

        #region IDialogContainer

        public ERPScanProfile[] ScanProfiles
        {
            get
            {
                return this.ViewActions.ScanProfiles;
            }
        }

        public abstract void SelectByKey(string key, bool focus, params object[] values);

        public abstract Task<object[]> SelectByKeyAsync(string key, bool moveFocus, params object[] values);

        public virtual string PathElement => string.Empty;

        public abstract IViewEntityContainer ViewContainer
        { get; }

        public ERPViewAction CreateAction
        {
            get { return this.createAction; }
        }

        public ERPViewAction EditAction
        {
            get
            {
                return this.GetEditAction();
            }
        }

        public abstract ERPViewActions ViewActions
        { get; }

        public abstract ERPTranslationInfo TranslationInfo
        { get; }

        protected abstract void ReloadDataSource(int[] selectIds);

        public bool HasValidValues(EntityPropertyList fields)
        {
            return true;
        }

        public bool CanCreateEntities
        {
            get
            {
                // A null create action or one of type ViewSelectedEntity disables creation.
                return this.createAction != null && this.createAction.ActionType != ERPActionType.ViewSelectedEntity;
            }
        }

        public bool CanEditEntities(ERPEntity[] entities)
        {
            // The edit action is picked for the ids of exactly these entities; an action of type
            // EntityView only displays, so it disables editing.
            var ea = this.GetEditAction(entities.Select(e => e.Id).ToArray());
            return ea != null && ea.ActionType != ERPActionType.EntityView;
        }
        public bool HasNextEntity
        {
            get
            {
                if (this.ViewContainer == null) { return false; }
                // A next row exists only while the index is valid and below MaxIndex: index 4 with
                // MaxIndex 5 has one, index 5 does not, and -1 (no row current) never does.
                return this.ViewContainer.CurrentIndex >= 0 && this.ViewContainer.CurrentIndex < this.ViewContainer.MaxIndex;
            }
        }
        public bool HasPrevEntity
        {
            get
            {
                if (this.ViewContainer == null) { return false; }
                // Any index above 0 has a previous row; 0 and -1 do not.
                return this.ViewContainer.CurrentIndex > 0;
            }
        }
        public abstract bool IsChildContainer { get; }

        public int SourceId
        {
            get
            {
                return this.ViewActions.SourceId;
            }
        }

        public string SourceName
        {
            get
            {
                return this.ViewActions.SourceName;
            }
        }

        #region View
        public ERPEntity CreateNewEntity()
        {
            // GetEntites is virtual, so an override may return null; that and an empty result both
            // give null here.
            var entites = this.GetEntites(this.createAction);
            if (entites == null) { return null; }
            return entites.FirstOrDefault();
        }

        public int? GetActionRef(ERPEntity entity)
        {
            // A null entity stands for creation and returns the create dialog's reference;
            // otherwise the edit action chosen for the entity's id decides.
            if (entity == null) { return this.createAction?.DialogRef; }

            return this.GetEditAction(entity.Id)?.DialogRef;
        }

        public bool IsCurrentEntity(ERPEntity entity)
        {
            if (this.ViewContainer == null) { return false; }

            // A new entity has no row in the view, so it is never the current one.
            if (entity.State == EntityState.New) { return false; }

            if (this.ViewContainer.CurrentIndex < 0) { return false; }

            // Compares against the id cached for the current position, so the cache must have been
            // reset after a reload for this to reflect the new rows.
            return this.GetEntityId(this.ViewContainer.CurrentIndex) == entity.Id;
        }

        protected void GridModel_DataSourceReloaded(object sender, EventArgs e)
        {
            try
            {
                // Failures are logged and not rethrown, so nothing escapes to whoever raised the
                // event.
                this.ResetCache();
            }
            catch (Exception ex)
            {
                Common.Logging.WriteException(ex);
            }
        }

        internal void ResetCache()
        {
            lock (this.idCache)
            {
                this.idCache.Clear();
            }
        }

        /// <summary>
        /// On a cache miss the id is read from the view and stored even when it is null, so a row
        /// without an id is not read again until the cache is reset.
        /// </summary>
        private int? GetEntityId(int position)
        {
            int? entityId = null;

            lock (this.idCache)
            {
                if (this.idCache.ContainsKey(position))
                {
                    return this.idCache[position];
                }

                entityId = this.GetEntityIdUnsafe(position);

                this.idCache[position] = entityId;
            }

            return entityId;
        }

        private int? GetEntityIdUnsafe(int position)
        {
            // Typed view entities give their __Id; ExpandoObject rows give their "Id" member only
            // when it holds an int; any other row gives null.
            object entity = this.ViewContainer.GetEntity<object>(position);

            if (entity is ERPViewEntity)
            {
                return (entity as ERPViewEntity).__Id;
            }

            if (entity is ExpandoObject)
            {
                entity = EntityCopyHelper.GetValue(entity as ExpandoObject, "Id");

                if (entity is int)
                {
                    return (int)entity;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the named field from a typed or dynamic row; only a boxed true passes, so a
        /// missing field, null, false or a non-bool value all fail the condition.
        /// </summary>
        private bool GetEntityCondition(int position, string field)
        {
            object entity = this.ViewContainer.GetEntity<object>(position);
            object value = false;

            if (entity is ERPViewEntity)
            {
                value = EntityCopyHelper.GetValue((ERPViewEntity)entity, field);
            }

            if (entity is ExpandoObject)
            {
                value = EntityCopyHelper.GetValue((ExpandoObject)entity, field);
            }

            return (value as bool?) is true;
        }

        public ERPEntity MoveToNextEntity()
        {
            if (!this.HasNextEntity) { return null; }

            // The id and the condition are checked before the index moves, so a missing id or a
            // failed condition leaves the current position unchanged.
            var nextId = this.GetEntityId(this.ViewContainer.CurrentIndex + 1);

            if (!nextId.HasValue) { return null; }

            // The edit action is chosen for this single target id; its optional ConditionField
            // must be true on the target row, or navigation is refused.
            var action = this.GetEditAction(nextId.Value);

            if (!string.IsNullOrEmpty(action?.ConditionField) &&
                !this.GetEntityCondition(this.ViewContainer.CurrentIndex + 1, action.ConditionField))
            {
                return null;
            }

            // The index advances before the entity is loaded, so the view has moved even if
            // loading yields nothing.
            this.ViewContainer.CurrentIndex++;
            return this.GetEntites(action, nextId.Value)?.FirstOrDefault();
        }

        /// <summary>
        /// The params array lets callers pass one id or a whole selection to the
        /// selection-to-action function; without a function the result is null.
        /// </summary>
        private ERPViewAction GetEditAction(params int[] args)
        {
            if (this.getEditAction != null)
            {
                return this.getEditAction(args);
            }
            return null;
        }

        public ERPEntity MoveToPrevEntity()
        {
            if (!this.HasPrevEntity) { return null; }

            // Mirrors MoveToNextEntity one row back, with the same checks done before the index is
            // decremented.
            var prevId = this.GetEntityId(this.ViewContainer.CurrentIndex - 1);

            if (!prevId.HasValue) { return null; }

            var action = this.GetEditAction(prevId.Value);

            if (!string.IsNullOrEmpty(action?.ConditionField) &&
                !this.GetEntityCondition(this.ViewContainer.CurrentIndex - 1, action.ConditionField))
            {
                return null;
            }

            this.ViewContainer.CurrentIndex--;

            return this.GetEntites(action, prevId.Value)?.FirstOrDefault();
        }

        public async Task<ERPEntity> MoveToEntity(int id)
        {
            var current = this.ViewContainer.CurrentIndex;
            // After the key selection, the id is read from whatever position the view then
            // reports, not taken from the requested id.
            await this.SelectByKeyAsync("Id", true, id);
            var entityId = this.GetEntityId(this.ViewContainer.CurrentIndex);

            if (entityId.HasValue)
            {
                var action = this.GetEditAction(entityId.Value);

                if (!string.IsNullOrEmpty(action?.ConditionField) &&
                    !this.GetEntityCondition(this.ViewContainer.CurrentIndex, action.ConditionField))
                {
                    return null;
                }

                return this.GetEntites(action, entityId.Value)?.FirstOrDefault();
            }

            return null;
        }


        public int? GetNextEntityId()
        {
            if (!this.HasNextEntity)
            {
                return null;
            }

            // Peeks without moving the index and uses the same cache; gives null at the end of the
            // view or when the row has no id.
            return this.GetEntityId(this.ViewContainer.CurrentIndex + 1);
        }

        public int? GetPrevEntityId()
        {
            if (!this.HasPrevEntity)
            {
                return null;
            }

            return this.GetEntityId(this.ViewContainer.CurrentIndex - 1);
        }

        public virtual ERPEntity[] SaveEntities(int refId, ERPEntity[] entities, Common.IProgressStatus progState = null)
        {
            // A null or empty list is rejected before any call to the connection.
            if (entities == null || entities.Length == 0)
            {
                throw new ArgumentException(Common.tr._("Liste mit der zu speichernden Entitäten."), nameof(entities));
            }

            // Blocks on the asynchronous save through Result; a null result is treated as no saved
            // ids.
            ERPEntity[] getEntitiesResult = this.Addon.ERPConnection.SaveEntities(refId, progState, entities).Result;
            var ids = getEntitiesResult != null ? getEntitiesResult.Select(entity => entity.Id).ToArray() : new int[0];

            // When the create dialog was used, the saved ids are reloaded through the edit dialog,
            // with the edit action chosen from the ids of the entities passed in; without an edit
            // action or without saved ids, an empty array is returned.
            if (refId == this.createAction?.DialogRef)
            {
                var action = this.GetEditAction(entities.Select(e => e.Id).ToArray());

                if (action != null && ids.Length > 0)
                {
                    getEntitiesResult = this.Addon.ERPConnection.GetEntities(action.DialogRef, ids);
                }
                else
                {
                    getEntitiesResult = new ERPEntity[0];
                }
            }

            // Runs for create and edit saves alike and passes the saved ids, so the subclass can
            // select them after reloading.
            ReloadDataSource(ids);

            return getEntitiesResult;
        }

        public void SetCurrentEntity(ERPEntity entity)
        {
            this.SelectByKey("Id", true, entity.Id);
        }
        #endregion
        #region Dialog
        /// <summary>
        /// Returns an array of all <see cref="ERPEntity"/> depending on the actiontype.<para/>
        /// <see cref="ERPActionType.ViewCurrentEntity"/> and <see cref="ERPActionType.CreateCurrentEntity"/> return one element.<para/>
        /// <see cref="ERPActionType.ViewSelectedEntity"/> returns the entities of the selected elements.<para/>
        /// <see cref="ERPActionType.EntityView"/> returns the current element of the current view.
        /// </summary>
        /// <returns></returns>
        public virtual ERPEntity[] GetEntites(ERPViewAction action, params int[] entityIds)
        {
            if (action == null)
            {
                return Array.Empty<ERPEntity>();
            }

            int id = action.DialogRef;
            ERPEntity[] entities;

            // Current and create actions produce exactly one fresh entity from the dialog and
            // ignore entityIds.
            if (action.ActionType == ERPActionType.ViewCurrentEntity || action.ActionType == ERPActionType.CreateCurrentEntity)
            {
                var entity = this.Addon.ERPConnection.GetNewEntity(id);
                entities = new ERPEntity[] { entity };
            }
            else if (action.ActionType == ERPActionType.ViewSelectedEntity)
            {
                // The selected entities are loaded and each is copied into a fresh entity of the
                // same dialog, so two selected ids yield two new, prefilled entities.
                var dialogConfig = this.Addon.ERPConnection.GetDialog(action.DialogRef);
                var dialogEntities = this.Addon.ERPConnection.GetEntities(id, entityIds).ToArray();

                if (dialogEntities.Length == 0)
                {
                    return Array.Empty<ERPEntity>();
                }

                entities = dialogEntities.Select(
                    entity =>
                    {
                        var newEntity = this.Addon.ERPConnection.GetNewEntity(id);
                        CopyDataToNewEntity(dialogConfig, entity, newEntity);
                        return newEntity;
                    }).ToArray();
            }
            else
            {
                // Any other action type loads the existing entities for the given ids.
                entities = this.Addon.ERPConnection.GetEntities(id, entityIds).ToArray();
            }

            return entities;
        }

        private void CopyDataToNewEntity(ERPDialogConfig dialogConfig, ERPEntity entity, ERPEntity newEntity)
        {
            newEntity.__PrivateData = entity.__PrivateData;

            foreach (var dialogField in dialogConfig.Fields)
            {
                var srcProperty = entity.Properties.FirstOrDefault(e => e.FieldName == dialogField.FieldName);
                var destProperty = newEntity.Properties.FirstOrDefault(e => e.FieldName == dialogField.FieldName);

                // A field is copied only when both entities have it, the target is visible and
                // writable, and both properties have the same runtime type; data types outside
                // this list are skipped.
                if (srcProperty != null
                    && destProperty != null
                    && !destProperty.IsHidden
                    && !destProperty.IsReadOnly
                    && srcProperty.GetType() == destProperty.GetType())
                {
                    switch (dialogField.DataType)
                    {
                        case ERPDataType.String:
                        case ERPDataType.Short:
                        case ERPDataType.Integer:
                        case ERPDataType.Long:
                        case ERPDataType.Float:
                        case ERPDataType.Decimal:
                        case ERPDataType.Image:
                        case ERPDataType.Document:
                        case ERPDataType.DateTime:
                        case ERPDataType.Date:
                        case ERPDataType.Boolean:
                        case ERPDataType.CodeEditor:
                        case ERPDataType.FTSBox:
                        case ERPDataType.TreeBox:
                        case ERPDataType.Hyperlink:
                        case ERPDataType.ProgressBar:
                        case ERPDataType.CheckEdit:
                            destProperty.AssignValue(srcProperty);
                            break;
                        default:
                            continue;
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
