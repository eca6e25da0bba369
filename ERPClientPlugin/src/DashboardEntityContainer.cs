/*
 * Adapts a dashboard grid selection to the entity container interface so that a chosen view action
 * can be run on the selected entity ids. The constructor picks the action and, when that action
 * has a condition field, loads the selected view items and clears the action if any of them fails
 * that condition. GetEntities loads the entities through the action's dialog reference, or for
 * order-position actions builds one new foreign entity. SaveEntities saves while blocking the
 * caller, then reloads and reselects grid rows on the grid's dispatcher. The navigation and
 * creation members return fixed false or null values.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	class DashboardEntityContainer : IEntityContainer
	{
		private TableViewModel _tableModel;
		private int[] _entityIds;
		private ERPViewAction _action;
		private ERPView _view;

		public DashboardEntityContainer (ERPView view, TableViewModel gridModel, string actionName, int[] entityIds)
		{
			_tableModel = gridModel;
			_entityIds = entityIds;
			_View = view;

			// An empty name or "default" asks for the default entity action with no item as
			// context; any other name must match an ActionName exactly, otherwise the result is
			// null.
			if (String.IsNullOrEmpty (actionName) || actionName == "default")
				_action = ViewActionHelper.GetDefaultEntityAction (_View.Actions, _ConnectionAddon, null, false);
			else
				_action = _View.Actions.ViewActions.FirstOrDefault (a => a.ActionName == actionName);

			// The constructor fails outright when no action fits, so a constructed container
			// always starts with an action.
			if (_action == null)
				throw new Exception ("Failed to identify valid action for value export dashboard.");

			if (!String.IsNullOrEmpty (_action.ConditionField))
			{
				// Builds an OR filter over the selected ids, so ids 5 and 7 give "ids:eq:5 OR
				// ids:eq:7".
				var idlst = String.Join (" OR ", entityIds.Select (i => "ids:eq:" + i.ToString ()));
				var cmpt = _ConnectionAddon.ERPConnection.GetViewQuerable (_View.Info, _View.Actions.ViewRef, idlst, true).Queryable.ToArray ();
				if (cmpt.Length == 0)
					throw new Exception ("No view items are available to export.");

				// The default action is chosen again with the first loaded item as context, which
				// may give a different action or null.
				if (String.IsNullOrEmpty (actionName) || actionName == "default")
					_action = ViewActionHelper.GetDefaultEntityAction (_View.Actions, _ConnectionAddon, cmpt[0], false);

				// The action is dropped if any item's condition value is false. A read that throws
				// is logged and counts as false, so HasAction becomes false instead of the
				// constructor failing.
				if (_action != null && !String.IsNullOrEmpty (_action.ConditionField) && cmpt.Any (x =>
				{
					try
					{
						return !EntityChangesContainer.GetValue<bool> (x, _action.ConditionField);
					}
					catch (Exception ex)
					{
						Logging.WriteException (ex);
						return true;
					}
				}))
					_action = null;
			}
		}

		public ERPTranslationInfo TranslationInfo
		{
			get
			{
				return _View.Info.TranslationInfo;
			}
		}

		public IParentWindow ParentWindow
		{
			get
			{
				return _tableModel.HelperService;
			}
		}

		public bool HasAction
		{
			get
			{
				return _action != null;
			}
		}

		public ERPEntity[] GetEntities ()
		{
			try
			{
				// Any failure in loading or building entities is logged, and the method then
				// returns null.
				var entRef = _action.DialogRef;
				var res = _ConnectionAddon.ERPConnection.GetEntities (entRef, _entityIds).ToArray ();
				if (_action.ActionType == ERPActionType.ORDER_POS)
				{
					// Order-position actions need exactly one loaded entity; any other count
					// returns null.
					if (res != null ? res.Length != 1 : true)
						return null;
					int? refId = null;
					if (res != null && res.Length == 1)
						refId = res[0].Id;
					// The single loaded entity's id becomes the reference of a freshly created
					// foreign entity, which is returned as a one-element array.
					var fec = new CreateForeignEntityContainer (_ConnectionAddon, _tableModel, _View, _action, refId);
					return new ERPEntity[] { fec.CreateNewEntity () };
				}
				else
					return res;
			}
			catch (Exception ex)
			{
				Logging.WriteException (ex);
			}
			return null;
		}

		public bool HasValidValues (EntityPropertyList fields)
		{
			return true;
		}

		/// <summary>
		/// The connection addon is read from the table model on every access rather than cached.
		/// </summary>
		private ConnectionAddon _ConnectionAddon
		{
			get
			{
				return _tableModel.Addon;
			}
		}

		private ERPView _View
		{
			get
			{
				return _view;
			}
			set
			{
				_view = value;
			}
		}

		public bool CanCreateEntities
		{
			get
			{
				return false;
			}
		}

		public bool CanEditEntities (ERPEntity[] entities)
		{
			// Editing needs a surviving action that is not a value export.
			return _action != null && this._action.ActionType != ERPActionType.VALUE_EXPORT;
		}

		public bool HasNextEntity
		{
			get
			{
				return false;
			}
		}

		public bool HasPrevEntity
		{
			get
			{
				return false;
			}
		}

		public bool IsChildContainer
		{
			get
			{
				return false;
			}
		}

		public string PathElement
		{
			get
			{
				return String.Empty;
			}
		}

		public int SourceId
		{
			get
			{
				return _View.Actions.SourceId;
			}
		}

		public string SourceName
		{
			get
			{
				return _View.Actions.SourceName;
			}
		}

		public ERPEntity CreateNewEntity ()
		{
			return null;
		}

		public int? GetActionRef (ERPEntity entity)
		{
			// Every entity gets the same dialog reference; it is null once the action has been
			// cleared.
			return _action?.DialogRef;
		}

		public bool IsCurrentEntity (ERPEntity entity)
		{
			return false;
		}

		public ERPEntity MoveToNextEntity ()
		{
			return null;
		}

		public System.Threading.Tasks.Task<ERPEntity> MoveToEntity (int id)
		{
			return null;
		}

		public int? GetNextEntityId ()
		{
			return null;
		}

		public int? GetPrevEntityId ()
		{
			return null;
		}

		public ERPEntity MoveToPrevEntity ()
		{
			return null;
		}

		public ERPEntity[] SaveEntities (int refId, ERPEntity[] entities, Common.IProgressStatus progState)
		{
			// Null or empty input is rejected before the connection is used.
			if (entities == null || entities.Length == 0)
				throw new ArgumentException (MelnoTec.Common.tr._ ("The entities to save cannot be empty."), nameof (entities));
			// Result blocks until the save has finished.
			var res = _ConnectionAddon.ERPConnection.SaveEntities (refId, progState, entities).Result;
			// Grid updates are queued on the dispatcher: the data source is reloaded first, then
			// the saved ids are reselected, or SelectByKey is called with false when the save
			// returned null.
			_tableModel.Dispatcher.BeginInvoke (new Action (() =>
			{
				_tableModel.ReloadDataSource ();
				if (res != null)
					_tableModel.SelectByKey ("id", true, res.Select (e => (object)e.Id).ToArray ());
				else
					_tableModel.SelectByKey ("id", false);
			}));
			return res;
		}

		public ERPScanProfile[] ScanProfiles
		{
			get
			{
				return _View.Actions.ScanProfiles;
			}
		}

		public void SetCurrentEntity (ERPEntity entity)
		{
			// The entity must not be null, since its Id selects the grid row.
			_tableModel.SelectByKey ("id", true, entity.Id);
		}
	}
}
