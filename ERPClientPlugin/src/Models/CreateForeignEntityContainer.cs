/*
 * Entity container for an action that creates one new entity in another dialog, optionally linked
 * to the row selected in a table view. It serves a single entity: navigation members report no
 * further entities and return null or zero. CreateNewEntity asks the connection for a blank entity
 * and, given a selected id, fills the reference named by ActionParameter with it. HasValidValues
 * records the referenced id from the edited fields. SaveEntities saves through the connection,
 * then reloads the parent view and selects the entity now referenced by the saved result.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class CreateForeignEntityContainer : IEntityContainer
    {
        private ConnectionAddon m_addon;
        private TableViewModel m_parent;
        private ERPViewAction m_action;
        private ERPView m_view;
        private int? m_entId;
        private int? m_refEntId;
        public CreateForeignEntityContainer(ConnectionAddon addon, TableViewModel parent, ERPView view, ERPViewAction action, int? selId)
        {
            m_addon = addon;
            m_parent = parent;
            m_action = action;
            m_entId = selId;
            m_view = view;
        }

        public ERPTranslationInfo TranslationInfo => m_view.Info.TranslationInfo;
        public IParentWindow ParentWindow => m_parent.HelperService;

        public bool HasValidValues(EntityPropertyList fields)
        {
            // Only the property named by the action parameter is checked. It fails when present
            // but unset, and a missing property passes. Its reference id is kept for
            // GetRefEntityId; the id is null when the property is absent or not a reference
            // property.
            EntityPropertyModelBase entityPropertyModelBase = fields.FirstOrDefault((EntityPropertyModelBase a) => a.FieldName == m_action.ActionParameter);
            m_refEntId = (entityPropertyModelBase as EntityReferencePropertyModel)?.ValueId;
            if (entityPropertyModelBase != null && !entityPropertyModelBase.IsSet)
            {
                return false;
            }
            return true;
        }

        internal int? GetRefEntityId()
        {
            return m_refEntId;
        }

        public ERPScanProfile[] ScanProfiles => null;
        /// <summary>
        /// Creation is offered only when a selected id was given to the constructor or set by a
        /// later save.
        /// </summary>
        public bool CanCreateEntities => m_entId.HasValue;

        public bool CanEditEntities(ERPEntity[] entities)
        {
            return true;
        }

        /// <summary>
        /// Fixed at zero; assignments are ignored because the container holds no entity list.
        /// </summary>
        public int CurrentIndex
        {
            get { return 0; }
            set {}
        }

        public bool HasNextEntity => false;

        public bool HasPrevEntity => false;

        public bool IsChildContainer => false;

        public string PathElement => string.Empty;

        public int MaxIndex => 0;

        public int SourceId => m_action.SourceId;

        public string SourceName => m_action.SourceName;

        public ERPEntity CreateNewEntity()
        {
            // A blank entity is fetched from the dialog; with an id it is linked to the selected
            // row.
            var ent = m_addon.ERPConnection.GetNewEntity(m_action.DialogRef);
            if (m_entId.HasValue)
            {
                var parentReference = ent.GetProperties(m_action.ActionParameter).OfType<ERPEntityEntityProperty>().FirstOrDefault();
                if (parentReference != null)
                {
                    // A null list is created and an existing one is emptied, so the reference ends
                    // up holding just the selected id.
                    if (parentReference.Entities == null)
                    {
                        parentReference.Entities = new ObservableCollection<ERPEntity>();
                    }
                    else
                    {
                        parentReference.Entities.Clear();
                    }
                    // The linked entity is a stub carrying only the selected id, with state New.
                    var childEnt = new ERPEntity();
                    childEnt.Id = m_entId.Value;
                    childEnt.State = EntityState.New;
                    parentReference.Entities.Add(childEnt);
                }
            }
            return ent;
        }

        public int? GetActionRef(ERPEntity entity)
        {
            return m_action.DialogRef;
        }

        public TEntity GetEntity<TEntity>(int idx) where TEntity : class
        {
            return null;
        }

        public bool IsCurrentEntity(ERPEntity entity)
        {
            return false;
        }

        public ERPEntity MoveToNextEntity()
        {
            return null;
        }

        public ERPEntity MoveToPrevEntity()
        {
            return null;
        }

        public Task<ERPEntity> MoveToEntity(int id)
        {
            return null;
        }

        public int? GetNextEntityId()
        {
            return null;
        }

        public int? GetPrevEntityId()
        {
            return null;
        }

        public ERPEntity[] GetEntites(ERPViewAction action, params int[] entityIds)
        {
            // Fetches the ids from the given action's dialog, not from this container's own
            // action.
            return m_addon.ERPConnection.GetEntities(action.DialogRef, entityIds).ToArray();
        }

        public ERPEntity[] SaveEntities(int refId, ERPEntity[] entities, IProgressStatus progState)
        {
            // Null or empty input throws ArgumentException before the connection is called.
            if (entities == null || entities.Length == 0)
            {
                throw new ArgumentException("Keine Daten zum Speichern", "entities");
            }
            // Result blocks until the asynchronous save finishes, so callers see a synchronous
            // save.
            var retVal = m_addon.ERPConnection.SaveEntities(refId, progState, entities).Result;
            // From the first saved entity, the first entity in its ActionParameter reference gives
            // the id to select. A null at any step skips the refresh.
            var selId = retVal?.FirstOrDefault()?.GetProperties(m_action.ActionParameter).OfType<ERPEntityEntityProperty>().FirstOrDefault()?.Entities?.FirstOrDefault()?.Id;
            if (selId != null && m_parent != null)
            {
                // Storing the id means a later CreateNewEntity links to the newly referenced
                // entity.
                m_entId = selId;
                // Reload and selection run through the parent's Dispatcher, because the view must
                // be updated on the thread that owns it.
                m_parent.Dispatcher.Invoke(() =>
                {
                    m_parent.ReloadDataSource();
                    m_parent.SelectByKey(IdColumn.ColName, true, m_entId);
                });
            }
            return retVal;
        }

        public void SetCurrentEntity(ERPEntity entity)
        {
        }
    }
}
