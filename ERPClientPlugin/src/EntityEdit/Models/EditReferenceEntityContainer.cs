using MelnoTec.ERP.Connection;
using System.Threading.Tasks;
using System;
using MelnoTec.Common;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Manages entity data for edit reference window
    /// </summary>
    class EditReferenceEntityContainer : IEntityContainer
    {
        private ConnectionAddon addon;
        private ERPViewAction action;
        private ERPViewActions viewActions;

        /// <summary>
        /// Creates manager for managing entity data for edit reference dialog
        /// </summary>
        /// <param name="addon">DMS addon where we are loaded in</param>
        /// <param name="action">View action, NOT translated!</param>
        public EditReferenceEntityContainer(ConnectionAddon addon, IParentWindow parentWindow, ERPViewAction action, ERPViewActions viewActions, ERPTranslationInfo transInfo)
        {
            this.ParentWindow = parentWindow;
            this.addon = addon;
            this.action = action;
            this.viewActions = viewActions;
            this.TranslationInfo = transInfo;
        }

        /// <summary>
        /// Scanning profiles to use in edit dialogs
        /// </summary>
        public ERPScanProfile[] ScanProfiles => viewActions?.ScanProfiles;

        /// <summary>
        /// Accesses translation infos of view
        /// </summary>
        public ERPTranslationInfo TranslationInfo { get; private set; }

        /// <summary>
        /// Gets the parent window
        /// </summary>
        public IParentWindow ParentWindow { get; private set; }

        /// <summary>
        /// Returns true, if all fields are valid and all mandatory fields are filled
        /// </summary>
        /// <param name="fields">The fields to check</param>
        /// <returns><c>true</c> if valid - otherwise <c>false</c></returns>
        public bool HasValidValues(EntityPropertyList fields)
        {
            // Always accepts, whatever the field values.
            return true;
        }

        /// <summary>
        /// Indicates whether an entity may be created
        /// </summary>
        public bool CanCreateEntities
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether entities can be edited
        /// </summary>
        /// <param name="entities">Entities to check</param>
        /// <returns>Whether entities can be edited</returns>
        public bool CanEditEntities(ERPEntity[] entities)
        {
            return true;
        }

        /// <summary>
        /// There is no next entity
        /// </summary>
        public bool HasNextEntity
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// There is no prev entity
        /// </summary>
        public bool HasPrevEntity
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// This is not a child entity.
        /// </summary>
        public bool IsChildContainer
        {
            get { return false; }
        }

        /// <summary>
        /// Arbitrary string which uniquely identifies the entity, e.g. with an index
        /// </summary>
        public string PathElement { get { return string.Empty; } }

        /// <summary>
        /// The view action's source id
        /// </summary>
        public int SourceId
        {
            get { return action.SourceId; }
        }

        /// <summary>
        /// The view action's source name
        /// </summary>
        public string SourceName
        {
            get { return action.SourceName; }
        }

        /// <summary>
        /// No new entity can be created here
        /// </summary>
        /// <returns>Always <c>null</c></returns>
        public ERPEntity CreateNewEntity()
        {
            return null;
        }

        /// <summary>
        /// Gets the dialog id for this window
        /// </summary>
        /// <param name="entity">Display entity</param>
        /// <returns>The dialog reference of the view action</returns>
        public int? GetActionRef(ERPEntity entity)
        {
            // The same dialog reference is used for every entity.
            return action.DialogRef;
        }

        /// <summary>
        /// Return whether this is the current header/linesave entity
        /// </summary>
        /// <param name="entity">The entity to check</param>
        /// <returns>Whether it is the current entity</returns>
        public bool IsCurrentEntity(ERPEntity entity)
        {
            return false;
        }

        /// <summary>
        /// Move to next entity in header/linesave
        /// </summary>
        /// <returns>The next entity if any</returns>
        public ERPEntity MoveToNextEntity()
        {
            return null;
        }

        /// <summary>
        /// Move to prev entity in header/linesave
        /// </summary>
        /// <returns>The prev entity if any</returns>
        public ERPEntity MoveToPrevEntity()
        {
            return null;
        }

        /// <summary>
        /// Move to an entity with given ID in header/linesave
        /// </summary>
        /// <param name="id">ID of the new current entity</param>
        /// <returns>The entity with given ID if any</returns>
        public Task<ERPEntity> MoveToEntity(int id)
        {
            // Returns a null task, not a task yielding null; awaiting it throws.
            return null;
        }

        /// <summary>
        /// Gets the id of the next entity
        /// </summary>
        /// <returns>null if there is no such entity</returns>
        public int? GetNextEntityId()
        {
            return null;
        }

        /// <summary>
        /// Gets the id of the prev entity
        /// </summary>
        /// <returns>null if there is no such entity</returns>
        public int? GetPrevEntityId()
        {
            return null;
        }

        /// <summary>
        /// Loads multiple entities from database.
        /// </summary>
        /// <param name="action">The action to load data from</param>
        /// <param name="entityIds">ids of the requested entities</param>
        /// <returns>The entities that could be loaded</returns>
        public ERPEntity[] GetEntites(ERPViewAction action, params int[] entityIds)
        {
            // Entities the connection cannot load are absent from the result, so it may be shorter
            // than the id list.
            return addon.ERPConnection.GetEntities(action.DialogRef, entityIds).ToArray();
        }

        /// <summary>
        /// Stores multiple entities in database and throws an exception if no entity is given.
        /// </summary>
        /// <param name="refId">Id of the action to store the entities to</param>
        /// <param name="entities">The entities to save</param>
        /// <param name="progState">To show the progress a progress dialog</param>
        /// <returns>The stored entities, containing all server changes, like new ids</returns>
        public ERPEntity[] SaveEntities(int refId, ERPEntity[] entities, IProgressStatus progState)
        {
            // Empty or null input is rejected before any call to the connection.
            if (entities == null || entities.Length == 0)
            {
                throw new ArgumentException("No entity to save.", nameof(entities));
            }

            // Blocks the calling thread until the save finishes; calling from a UI thread with a
            // captured context can deadlock.
            return addon.ERPConnection.SaveEntities(refId, progState, entities).Result;
        }

        public void SetCurrentEntity(ERPEntity entity)
        {
            // Do nothing since it is an explicitly selected references and therefore current already
        }
    }
}
