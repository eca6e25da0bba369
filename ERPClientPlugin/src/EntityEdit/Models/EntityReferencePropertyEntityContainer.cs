/*
 * Connects a reference-value model to the action-entity container used by ERP view actions.
 * Selection, view and translation requests go to the model and its grid, while loads and saves go
 * through the model's changes container. When the parent field's view does not allow direct edit,
 * saved entities are not persisted. They are stamped with the action reference and kept as pending
 * entity actions, and later loads return clones of those pending entries instead of fresh data.
 * New entities get ids from the parent model's GetNextNewEntityId, and each buffered save ends by
 * refreshing the model's local data for the saved ids.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal class EntityReferencePropertyEntityContainer : ActionEntityContainer
    {
        private IReferenceValueModelBase model;
        /// <summary>
        /// When true, saving an entity that already has pending entries only copies its
        /// ReferenceState and ReferenceChangeReference onto them instead of replacing them.
        /// </summary>
        private bool changeRefStateOnly;

        public EntityReferencePropertyEntityContainer(IReferenceValueModelBase model, ERPViewAction createAction, Func<IEnumerable<int>, ERPViewAction> getEditAction, bool changeRefStateOnly = false)
            : base(createAction, getEditAction)
        {
            this.model = model;
            // The weak event manager keeps the grid model from holding this container alive; the
            // subscription is made only if a grid model exists at construction.
            if (this.model.GridModel != null)
                WeakEventManager<ERPGridModelBase, EventArgs>.AddHandler(this.model.GridModel, "DataSourceReloaded", GridModel_DataSourceReloaded);
            this.changeRefStateOnly = changeRefStateOnly;
        }

        public override ConnectionAddon Addon => model.ChangesContainer.Parent.Addon;

        public override void SelectByKey(string key, bool focus, object[] values) => model.GridModel?.SelectByKey(key, focus, values);

        /// <summary>
        /// Without a grid model this yields a completed task with a null result rather than a null
        /// task.
        /// </summary>
        public override Task<object[]> SelectByKeyAsync(string key, bool moveFocus, params object[] values) => model.GridModel?.SelectByKeyAsync(key, moveFocus, values) ?? Task.FromResult<object[]>(null);

        public override ERPViewActions ViewActions => model.ViewActions;

        public override ERPTranslationInfo TranslationInfo => model.TranslationInfo;

        public override IViewEntityContainer ViewContainer => model.GridModel?.ViewEntityContainer ?? DummyEntityViewContainer.Instance;

        /// <summary>
        /// A non-direct-edit parent view makes this a child container, which matches SaveEntities
        /// buffering changes instead of saving them.
        /// </summary>
        public override bool IsChildContainer => !model.ChangesContainer.Parent.Field.ViewInfo.DirectEdit;

        public override string PathElement => model.Field.FieldName;

        protected override void ReloadDataSource(int[] selectIds)
        {
            // Comparing with false also takes the synchronous Invoke path when any link in the
            // chain is null, so only an explicit NoAsyncLoad of false queues the reload with
            // BeginInvoke.
            if(model?.GridModel?.Parent?.Parent?.Model?.NoAsyncLoad != false)
                model.GridModel?.Dispatcher.Invoke(() => { model.ReloadDataSource(selectIds.Cast<object>().ToArray()); });
            else
                model.GridModel?.Dispatcher.BeginInvoke(new Action(() => { model.ReloadDataSource(selectIds.Cast<object>().ToArray()); }));
        }

        /// <summary>
        /// With isCreate this delegates to the action-type based overload; otherwise it behaves
        /// like that overload's non-create branch for any action type.
        /// </summary>
        public ERPEntity[] GetEntites(ERPViewAction action, int[] entityIds, bool isCreate)
        {
            if (isCreate)
                return GetEntites(action, entityIds);

            List<ERPEntity> result = new List<ERPEntity>();
            // Ids without a pending entry that carries an ActionReference are loaded through the
            // base container, and the rest come from clones of pending entries, so callers can
            // edit them without touching the buffered state. Loaded entities come first, so the
            // result order can differ from entityIds.
            if (entityIds.Any(id => !this.model.ChangesContainer.EntityActions.Any(e => e.Id == id && e.ActionReference != null)))
                result.AddRange(base.GetEntites(action, entityIds.Where(id => !this.model.ChangesContainer.EntityActions.Any(c => c.Id == id && c.ActionReference != null)).ToArray()));
            foreach (var entity in this.model.ChangesContainer.EntityActions.Where(a => a.ActionReference != null && entityIds.Contains(a.Id)))
                result.Add(entity.Clone());
            return result.ToArray();
        }

        public override ERPEntity[] GetEntites(ERPViewAction action, params int[] entityIds)
        {
            if (action.ActionType == ERPActionType.Create
                || action.ActionType == ERPActionType.CopyAndEdit
                || action.ActionType == ERPActionType.EditNew)
            {
                var result = base.GetEntites(action, entityIds);
                // Ids of zero or above are replaced with fresh ids from the parent model, so
                // loading entity 15 for CopyAndEdit returns an entity whose Id is the next new id;
                // ids below zero are kept.
                foreach (var entity in result)
                    if (entity.Id >= 0)
                        entity.Id = this.model.ChangesContainer.Parent.Model.GetNextNewEntityId();
                return result;
            }
            else
            {
                List<ERPEntity> result = new List<ERPEntity>();
                // Same split between base-loaded and pending entries as in the three-argument
                // overload.
                if (entityIds.Any(id => !this.model.ChangesContainer.EntityActions.Any(e => e.Id == id && e.ActionReference != null)))
                    result.AddRange(base.GetEntites(action, entityIds.Where(id => !this.model.ChangesContainer.EntityActions.Any(c => c.Id == id && c.ActionReference != null)).ToArray()));
                foreach (var entity in this.model.ChangesContainer.EntityActions.Where(a => a.ActionReference != null && entityIds.Contains(a.Id)))
                    result.Add(entity.Clone());
                return result.ToArray();
            }
        }

        public override ERPEntity[] SaveEntities(int refId, ERPEntity[] entities, IProgressStatus progState = null)
        {
            if (entities == null || entities.Length == 0)
                throw new ArgumentException(tr._("Objekt enthält keine Änderungen."), nameof(entities));

            // With direct edit the base container saves at once and nothing is buffered.
            if (this.model.ChangesContainer.Parent.Field.ViewInfo.DirectEdit)
                return base.SaveEntities(refId, entities, progState);

            // Entities already tied to an earlier action keep their own reference.
            foreach (var entity in entities)
                if (entity.ActionReference == null)
                    entity.ActionReference = refId;

            foreach (var entity in entities)
            {
                if (!this.changeRefStateOnly)
                {

                    // An earlier pending entry with a changed reference state passes that state
                    // on, so replacing the entry does not lose a reference change recorded before.
                    var org = this.model.ChangesContainer.EntityActions.FirstOrDefault(e => e.Id == entity.Id && e.ReferenceState != EntityRefenceState.Unchanged);

                    if (org != null)
                    {
                        entity.ReferenceState = org.ReferenceState;
                        entity.ReferenceChangeReference = org.ReferenceChangeReference;
                    }

                    // All pending entries with this id are dropped so the Add below replaces them;
                    // this runs before renumbering, so matching uses the incoming id.
                    this.model.ChangesContainer.EntityActions.RemoveAll(e => e.Id == entity.Id);
                }
            }

            foreach (ERPEntity entity in entities)
            {
                if (entity.State == EntityState.Create && entity.Id >= 0)
                    entity.Id = this.model.ChangesContainer.Parent.Model.GetNextNewEntityId();
                // In this mode nothing was removed above, so existing entries only take the new
                // reference fields, and the entity is added only when none match.
                if (this.changeRefStateOnly && this.model.ChangesContainer.EntityActions.Any(e => e.Id == entity.Id))
                {
                    foreach (var cur in this.model.ChangesContainer.EntityActions.Where(e => e.Id == entity.Id))
                    {
                        cur.ReferenceState = entity.ReferenceState;
                        cur.ReferenceChangeReference = entity.ReferenceChangeReference;
                    }
                }
                else
                    this.model.ChangesContainer.EntityActions.Add(entity);

                this.model.ChangesContainer.SetHasChanged();
            }

            // Wait blocks the caller until the refresh finishes; the returned array is the one
            // passed in, with ids and reference fields updated in place.
            this.model.RefreshLocalData(entities.Select(e => e.Id).ToArray()).Wait();

            return entities;
        }
    }
}
