/*
 * Builds EntityEditModel instances for records referenced from a reference-value model. The GetJS*
 * methods pick a view action, either by name or by the addon's default, and read each entity's
 * "_id" through GetValue. For edit and view they check through GetDefaultAction that all chosen
 * ids agree on an action, then call GetModel. GetModel starts GetModelAsync and blocks until it
 * finishes. GetModelAsync picks an entity container by action type and loads the entities on a
 * thread-pool task; most containers receive GetAction as a callback that resolves the action for a
 * given set of ids.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
	internal static class ReferenceValueModelExt
	{
		/// <summary>
		/// A named lookup only matches actions of type ActionEdit, while the unnamed case asks
		/// ViewActionHelper for the default create action.
		/// </summary>
		public static EntityEditModel GetJSCreateModel(this IReferenceValueModelBase parent, string actionName = null)
		{
			string name = actionName;
			ERPViewAction found;
			if (string.IsNullOrEmpty(name))
			{
				found = ViewActionHelper.GetDefaultCreateAction(parent.ViewActions, parent.ChangesContainer.Parent.Addon);
			}
			else
			{
				found = parent.ViewActions.ViewActions.FirstOrDefault((ERPViewAction va) => va.ActionName == name && va.ActionType == ERPActionType.ActionEdit);
			}
			ERPViewAction viewAction = found;
			if (viewAction == null)
			{
				throw new Exception("Failed to get action definition for foreign model");
			}
			// The empty id array makes GetModelAsync fall back to parent.SelectedItemIds.
			return parent.GetModel(viewAction, new int[0], isReadonly: false, noAsyncLoad: true, isCreate: true, null);
		}

		public static EntityEditModel GetJSEditModel(this IReferenceValueModelBase parent, string actionName = null, params ExpandoObject[] entities)
		{
			string name = actionName;
			ERPViewAction found;
			if (string.IsNullOrEmpty(name))
			{
				found = ViewActionHelper.GetDefaultEditAction(parent.ViewActions, parent.ChangesContainer.Parent.Addon);
			}
			else
			{
				found = parent.ViewActions.ViewActions.FirstOrDefault((ERPViewAction va) => va.ActionName == name && va.ActionType == ERPActionType.ActionEdit);
			}
			ERPViewAction viewAction = found;
			if (viewAction == null)
			{
				throw new Exception("Failed to get action definition for foreign model");
			}
			// A missing "_id" key yields 0. The cast unboxes, so the stored value must be a boxed
			// int; for example, a boxed long throws InvalidCastException.
			int[] array = entities.Select((ExpandoObject entity) => GetValue<int>(entity, "_id")).ToArray();
			// This may swap in the action that all the dirty selected entities reference, or
			// return null when the ids don't share a compatible action.
			ERPViewAction defaultAction = parent.GetDefaultAction(array, viewAction);
			if (defaultAction == null)
			{
				throw new Exception("Failed to get action definition for foreign model");
			}
			return parent.GetModel(defaultAction, array, isReadonly: false, noAsyncLoad: true, isCreate: false, null);
		}

		public static EntityEditModel GetJSViewModel(this IReferenceValueModelBase parent, string actionName = null, params ExpandoObject[] entities)
		{
			string name = actionName;
			ERPViewAction found;
			if (string.IsNullOrEmpty(name))
			{
				// If there is no default view action, the default edit action is used, but the
				// model is still opened read-only below.
				found = (ViewActionHelper.GetDefaultViewAction(parent.ViewActions, parent.ChangesContainer.Parent.Addon) ?? ViewActionHelper.GetDefaultEditAction(parent.ViewActions, parent.ChangesContainer.Parent.Addon));
			}
			else
			{
				// Unlike the edit path, a named lookup here accepts ActionView or
				// ActionEditForCreate.
				found = parent.ViewActions.ViewActions.FirstOrDefault((ERPViewAction va) => va.ActionName == name && (va.ActionType == ERPActionType.ActionView || va.ActionType == ERPActionType.ActionEditForCreate));
			}
			ERPViewAction viewAction = found;
			if (viewAction == null)
			{
				throw new Exception("Failed to get action definition for foreign model");
			}
			int[] array = entities.Select((ExpandoObject entity) => GetValue<int>(entity, "_id")).ToArray();
			viewAction = parent.GetDefaultAction(array, viewAction);
			if (viewAction == null)
			{
				throw new Exception("Failed to get action definition for foreign model");
			}
			return parent.GetModel(viewAction, array, isReadonly: true, noAsyncLoad: true, isCreate: false, null);
		}

		/// <summary>
		/// Returns null for a null action; otherwise the caller waits for the whole load. An
		/// exception from the task surfaces as an AggregateException from Wait or Result.
		/// </summary>
		public static EntityEditModel GetModel(this IReferenceValueModelBase parent, ERPViewAction action, int[] entityIds, bool isReadonly, bool noAsyncLoad, bool isCreate, object actionParam = null)
		{
			if (action == null)
			{
				return null;
			}
			Task<EntityEditModel> modelAsync = parent.GetModelAsync(action, entityIds, isReadonly, noAsyncLoad, isCreate, actionParam);
			IHelperService helperService = parent.ChangesContainer.Parent.Model.HelperService;
			// This is false when HelperService or its dispatcher is null, or when the call comes
			// from another thread; in those cases it falls back to a plain Task.Wait.
			if (helperService?.ThreadDispatcher?.CheckAccess() ?? false)
			{
				// On the dispatcher thread, the wait goes through WaitWindow.Show with the task
				// instead of Task.Wait; Result below still blocks if the task is not yet complete.
				WaitWindow.Show(tr.@_("Creating Data Model", new object[0]), modelAsync, helperService);
			}
			else
			{
				modelAsync.Wait();
			}
			return modelAsync.Result;
		}

		public static Task<EntityEditModel> GetModelAsync(this IReferenceValueModelBase parent, ERPViewAction action, int[] entityIds, bool isReadonly, bool noAsyncLoad, bool isCreate, object actionParam)
		{
			// A null or empty id array is replaced by the parent's current selection.
			if (entityIds == null || !entityIds.Any())
			{
				entityIds = parent.SelectedItemIds;
			}
			IEntityContainer container;
			Func<ERPEntity[]> loadEntities;
			// For edit types, the callback resolves the action per id set through GetAction. With
			// DirectEdit, the addon's default edit action is the base for that resolution instead
			// of this action.
			if (action.ActionType == ERPActionType.ActionEdit || action.ActionType == ERPActionType.ActionEditReadonly)
			{
				if (!parent.Field.ViewInfo.DirectEdit)
				{
					container = new EntityReferencePropertyEntityContainer(parent, action, (IEnumerable<int> ids) => parent.GetAction(action, ids), false);
				}
				else
				{
					container = new EntityReferencePropertyEntityContainer(parent, action, (IEnumerable<int> ids) => parent.GetAction(parent.ViewActions.GetDefaultEditAction(parent.ChangesContainer.Parent.Addon), ids), false);
				}
				loadEntities = () => ((EntityReferencePropertyEntityContainer)container).GetEntites(action, entityIds, isCreate);
			}
			else if (action.ActionType == ERPActionType.ActionForeignCreate)
			{
				// A source id is passed only for exactly one id: ids {7} give 7, while {7, 9} or
				// null give null.
				int? sourceEntityId = null;
				if (entityIds?.Length == 1)
				{
					sourceEntityId = entityIds[0];
				}
				container = new CreateForeignEntityContainer(parent.ChangesContainer.Parent.Addon, null, null, action, sourceEntityId);
				loadEntities = () => ((CreateForeignEntityContainer)container).GetEntites(action, entityIds);
			}
			else if (action.ActionType == ERPActionType.ActionRefEditField)
			{
				// Both reference-edit action types build the same container and load the same way.
				container = new EditReferenceEntityContainer(parent.ChangesContainer.Parent.Addon, parent.ChangesContainer.Parent.Model.HelperService, action, null, parent.TranslationInfo);
				loadEntities = () => ((EditReferenceEntityContainer)container).GetEntites(action, entityIds);
			}
			else if (action.ActionType == ERPActionType.ActionRefEditFieldOld)
			{
				container = new EditReferenceEntityContainer(parent.ChangesContainer.Parent.Addon, parent.ChangesContainer.Parent.Model.HelperService, action, null, parent.TranslationInfo);
				loadEntities = () => ((EditReferenceEntityContainer)container).GetEntites(action, entityIds);
			}
			else if (action.ActionType == ERPActionType.ActionEditForCreate)
			{
				// The container is given the default create action, while its id callback resolves
				// starting from this EditForCreate action.
				container = new EntityReferencePropertyEntityContainer(parent, parent.ViewActions.GetDefaultCreateAction(parent.ChangesContainer.Parent.Addon), (IEnumerable<int> ids) => parent.GetAction(action, ids), false);
				loadEntities = () => ((EntityReferencePropertyEntityContainer)container).GetEntites(action, entityIds, isCreate);
			}
			else if (action.ActionType == ERPActionType.ActionCopy)
			{
				container = new EntityReferencePropertyEntityContainer(parent, action, (IEnumerable<int> ids) => parent.GetAction(parent.ViewActions.GetDefaultEditAction(parent.ChangesContainer.Parent.Addon), ids), false);
				loadEntities = () => ((EntityReferencePropertyEntityContainer)container).GetEntites(action, entityIds, isCreate);
			}
			else
			{
				// Any other action type gets a container with no action and is always forced
				// read-only.
				container = new EntityReferencePropertyEntityContainer(parent, null, (IEnumerable<int> ids) => parent.GetAction(action, ids), false);
				loadEntities = () => ((EntityReferencePropertyEntityContainer)container).GetEntites(action, entityIds, isCreate);
				isReadonly = true;
			}
			// Loading the entities and constructing the model both run on the thread pool, using
			// the container and the loader captured above.
			return Task.Run(delegate
			{
				ERPEntity[] entities = loadEntities();
				// The lock dictionary is passed only when the field is not in DirectEdit mode.
				ERPLockDictionary lockDict = parent.ChangesContainer.Parent.Field.ViewInfo.DirectEdit ? null : parent.ChangesContainer.Parent.Model.EntityLockDict;
				return new EntityEditModel(parent.ChangesContainer.Parent.Addon, parent.ChangesContainer.Parent.Dispatcher, lockDict, isCreate, entities, container, parent.ChangesContainer.Parent.Model, null, isReadonly, noAsyncLoad, enforceCreateScriptContext: false, actionParam);
			});
		}

		/// <summary>
		/// Only the first entity whose ActionReference matches a view action's DialogRef chooses
		/// the action. If that action's compatibility equals editAction's, editAction is kept.
		/// Otherwise, when the entity's action is an edit, read-only edit or copy type and
		/// editAction is the default view or edit action, the entity's action is taken. In any
		/// other case the result is null. Ids without an entity or without a matching action are
		/// skipped; if none match, editAction is returned unchanged.
		/// </summary>
		public static ERPViewAction GetAction(this IReferenceValueModelBase parent, ERPViewAction editAction, IEnumerable<int> entityIds)
		{
			if (entityIds != null && entityIds.Any())
			{
				ERPViewAction selectedAction = null;
				foreach (int item in entityIds)
				{
					ERPEntity entity = parent.ChangesContainer.EntityActions.FirstOrDefault((ERPEntity e) => e.Id == item);
					if (entity != null)
					{
						ERPViewAction entityAction = parent.ViewActions.ViewActions.FirstOrDefault((ERPViewAction va) => va.DialogRef == entity.ActionReference);
						if (entityAction != null)
						{
							// A later entity whose action differs from the chosen one in
							// compatibility rejects the whole set. Example: the chosen action has
							// compatibility 2 and a later entity's action has 3, so the result is
							// null.
							if (selectedAction != null && selectedAction != entityAction && selectedAction.ActionCompatiblity != entityAction.ActionCompatiblity)
							{
								return null;
							}
							if (selectedAction == null)
							{
								if (editAction != null && editAction.ActionCompatiblity.HasValue && editAction.ActionCompatiblity == entityAction.ActionCompatiblity)
								{
									selectedAction = editAction;
									continue;
								}
								if ((entityAction.ActionType == ERPActionType.ActionEdit || entityAction.ActionType == ERPActionType.ActionEditReadonly || entityAction.ActionType == ERPActionType.ActionCopy) && (editAction == parent.ViewActions.GetDefaultViewAction(parent.ChangesContainer.Parent.Addon) || editAction == parent.ViewActions.GetDefaultEditAction(parent.ChangesContainer.Parent.Addon)))
								{
									selectedAction = entityAction;
									continue;
								}
								return null;
							}
						}
					}
				}
				if (selectedAction != null)
				{
					return selectedAction;
				}
			}
			return editAction;
		}

		/// <summary>
		/// There are two stages. If every id is a dirty entity with the same ActionReference, the
		/// view action with that DialogRef is returned, which may be null. Otherwise the given
		/// action, or the default edit action, is returned only if each id is compatible with it;
		/// if not, the result is null. Example: ids {1, 2}, both dirty with reference 5, give the
		/// action whose DialogRef is 5; if entity 2 is clean, stage two decides.
		/// </summary>
		public static ERPViewAction GetDefaultAction(this IReferenceValueModelBase parent, int[] allIds, ERPViewAction action = null)
		{
			// This only picks a candidate reference from the first dirty entity that has one; the
			// All check below confirms it.
			int? actionReference = parent.ChangesContainer.EntityActions.FirstOrDefault((ERPEntity e) => allIds.Contains(e.Id) && e.ActionReference.HasValue && e.State == EntityState.Dirty)?.ActionReference;
			if (actionReference.HasValue && allIds.All(delegate (int id)
			{
				ERPEntity entity = parent.ChangesContainer.EntityActions.FirstOrDefault((ERPEntity e) => e.Id == id);
				if (entity == null)
				{
					return false;
				}
				if (entity.State != EntityState.Dirty)
				{
					return false;
				}
				int? entityReference = entity.ActionReference;
				int? expected = actionReference;
				// This is nullable equality spelled out, so two null references count as equal.
				return entityReference.GetValueOrDefault() == expected.GetValueOrDefault() && entityReference.HasValue == expected.HasValue;
			}))
			{
				return parent.ViewActions.ViewActions.FirstOrDefault((ERPViewAction va) => va.DialogRef == actionReference);
			}
			if (action == null)
			{
				action = parent.ViewActions.GetDefaultEditAction(parent.ChangesContainer.Parent.Addon);
			}
			if (action == null)
			{
				return null;
			}
			if (allIds.All(delegate (int id)
			{
				ERPEntity entity = parent.ChangesContainer.EntityActions.FirstOrDefault((ERPEntity e) => e.Id == id);
				// An id with no entity, or an entity with no reference, does not constrain the
				// action.
				if (entity == null)
				{
					return true;
				}
				int? entityReference = entity.ActionReference;
				if (!entityReference.HasValue)
				{
					return true;
				}
				if (entityReference.GetValueOrDefault() == action.DialogRef)
				{
					return true;
				}
				if (action.ActionCompatiblity.HasValue)
				{
					// When no view action matches the entity's reference, compatibility is null;
					// this never equals the action's non-null compatibility, so the id fails.
					int? compatibility = parent.ViewActions.ViewActions.FirstOrDefault((ERPViewAction va) => va.DialogRef == entity.ActionReference)?.ActionCompatiblity;
					if (compatibility == action.ActionCompatiblity)
					{
						return true;
					}
				}
				return false;
			}))
			{
				return action;
			}
			return null;
		}

		/// <summary>
		/// Reads a field from an ExpandoObject by key, or from any other object through a public
		/// property found by reflection. A null entity or a missing Expando key gives default(T). A
		/// missing property throws instead. A stored null with a value-type T throws on unboxing.
		/// </summary>
		public static T GetValue<T>(object entity, string field)
		{
			if (entity == null)
			{
				return default(T);
			}
			if (entity is ExpandoObject)
			{
				IDictionary<string, object> dictionary = entity as IDictionary<string, object>;
				if (dictionary.ContainsKey(field))
				{
					return (T)dictionary[field];
				}
				return default(T);
			}
			System.Reflection.PropertyInfo property = entity.GetType().GetProperty(field);
			if (property == null)
			{
				throw new Exception("Property '" + field + "' not found on Type '" + entity.GetType().Name + "'");
			}
			return (T)property.GetValue(entity);
		}
	}
}
