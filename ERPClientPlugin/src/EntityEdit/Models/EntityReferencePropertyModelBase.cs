/*
 * Base model for a form field that references other entities. It keeps a grid model, the
 * selection, toolbar actions and client and server edit-state flags, and it opens create and edit
 * dialogs for the referenced entities. The constructor wires the create and edit commands so that
 * CanEditDialog decides whether each is enabled and the abstract DoEditDialog runs it.
 * DoEditDialogInternal is the shared dialog routine: it builds an EntityEditModel on a background
 * task behind a wait window, shows it through ShowEditDialog, then disposes it. Local rows come
 * from ChangesContainer, which RefreshLocalData reloads and GetVisibleItems sorts and filters.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
	internal abstract class EntityReferencePropertyModelBase : EntityDialogPropertyModelBase, IReferenceValueModelBase
	{
		#region Fields

		/// <summary>
		/// Created in the constructor and recreated by the GridModel getter until the model is
		/// disposed; Dispose sets it to null.
		/// </summary>
		private EditReferenceModel m_gridModel;
		/// <summary>
		/// Id of the last single selection seen by gridModel_GridSelectionChanged; it is null when
		/// zero or several items were selected.
		/// </summary>
		private int? m_lastSelectionId;

		/// <summary>
		/// Set when entities created from files are saved without a dialog; DoEditDialogInternal
		/// also ORs in the shown dialog's HasSaved and includes the flag in its result.
		/// </summary>
		protected bool m_changed;

		#endregion Fields

		#region Constructors

		public EntityReferencePropertyModelBase(EntityPropertyList parent, ERPDialogField field) :
			base(parent, field)
		{
			// Both the execute and can-execute delegates look up the default create action again
			// on every call, so they follow changes to ViewActions.
			CreateCommand = new DelegateCommand<object>((param) =>
			{
				DoEditDialog(ViewActionHelper.GetDefaultCreateAction(ViewActions, parent.Addon), true, param);
			}, (param) => CanEditDialog(ViewActionHelper.GetDefaultCreateAction(ViewActions, parent.Addon)));
			m_gridModel = new EditReferenceModel(this);
			// The handler is registered through EntityPropertyList.AddHandler, and Dispose removes
			// it with the matching RemoveHandler, so the two calls must stay paired.
			EntityPropertyList.AddHandler<EditReferenceModel, EventArgs>(m_gridModel, nameof(ERPGridModelBase.GridSelectionChanged), gridModel_GridSelectionChanged);
			// Builds one wrapper per configured view column and passes each column's index as idx.
			m_gridModel.GridColumns = new ObservableCollection<IColumnInfo>(Field.ViewInfo.ViewColumns.Select((val, idx) => new ColumnInfoServerWrapper(parent.Addon, Field.ViewInfo.Configuration, val, idx)));
			// GetDefaultAction depends on the current SelectedItemIds, so the edit command's
			// target changes with the selection.
			EditCommand = new DelegateCommand<object>((param) =>
			{
				DoEditDialog(GetDefaultAction(), false, param);
			}, (param) => CanEditDialog(GetDefaultAction()));
			// Both states start as AllowAll, so the field starts with reference selection and
			// entry editing allowed.
			EditStateClient = EditState.AllowAll;
			EditStateServer = EditState.AllowAll;
		}

		#endregion Constructors

		#region Methods

		public abstract void ReloadDataSource(object[] toSelect);

		public abstract Task DoEditDialog(ERPViewAction action, bool isCreate, object actionParam);

		/// <summary>
		/// Hook with an empty body, meant for overrides.
		/// </summary>
		public virtual void CreationCompleted(bool hasSaved, int? id)
		{
		}

		/// <summary>
		/// Recreates the grid model when it is null, but not after disposal, so it returns null
		/// once the model is disposed.
		/// </summary>
		public EditReferenceModel GridModel
		{
			get
			{
				if (m_gridModel == null && !IsDisposed)
					m_gridModel = new EditReferenceModel(this);
				return m_gridModel;
			}
		}

		/// <summary>
		/// For an ExpandoObject the field is read as a dictionary key, and a missing key gives
		/// default(T). For other objects a public property is read by reflection, and a missing
		/// property throws. The (T) cast throws if the stored value has another type; an expando
		/// holding Id = 5 gives 5 for GetValue&lt;int&gt;, and 0 if Id is absent. This is separate
		/// from the parameterless GetValue&lt;T&gt;() calls used by the properties below.
		/// </summary>
		public static T GetValue<T>(object entity, string field)
		{
			if (entity == null)
				return default(T);
			if (entity is ExpandoObject)
			{
				IDictionary<string, object> expObj = entity as IDictionary<string, object>;
				if (expObj.ContainsKey(field))
					return (T)expObj[field];
				return default(T);
			}
			else
			{
				var propInfo = entity.GetType().GetProperty(field);
				if (propInfo == null)
					throw new Exception(@"Property """ + field + @""" not found on type """ + entity.GetType().Name + @""".");
				return (T)propInfo.GetValue(entity);
			}
		}

		public bool IsLocalMode
		{
			// The flag is stored on ChangesContainer, so every user of that container sees the
			// same value.
			get => ChangesContainer.IsLocalMode;
			protected set => ChangesContainer.IsLocalMode = value;
		}

		/// <summary>
		/// The query is lazy and runs when the caller enumerates it, using the sort column and
		/// filter criteria current at that moment.
		/// </summary>
		public virtual IEnumerable<ExpandoObject> GetVisibleItems()
		{
			IEnumerable<ExpandoObject> result = ChangesContainer.ItemList;
			// Only the first column that has a sort order is applied, and any further sorted
			// columns are ignored.
			var curSort = GridModel.GridColumns.FirstOrDefault(a => a.ColumnState.SortOrder != ColumnSortOrder.None);
			if (curSort != null)
			{
				if (curSort.ColumnState.SortOrder == ColumnSortOrder.Ascending)
					result = result.OrderBy(a => ((IDictionary<string, object>)a)[curSort.FieldName]);
				else
					result = result.OrderByDescending(a => ((IDictionary<string, object>)a)[curSort.FieldName]);
			}
			// An item stays only if the criteria evaluate to the boolean true; null, false and
			// non-boolean results drop it.
			if (GridModel.FilterCriteria != null)
				result = result.Where(a =>
				{
					var filterResult = Helper.EvaluateExpression(GridModel.FilterCriteria, a, Parent.Addon);
					return filterResult is bool && (bool)filterResult;
				});
			return result;
		}

		public Task<bool> RefreshLocalData(int[] toSelect = null)
		{
			// Captured before the refresh: true only when the grid filter was on and the local
			// list was still empty.
			var fromFilter = (GridModel?.IsFilterEnabled ?? false) && ChangesContainer.ItemList.Count == 0;
			var task = ChangesContainer.RefreshLocalData((a) =>
			{
				// The selection is restored only outside inline mode, and ids missing from the
				// refreshed list are dropped; toSelect {4, 7} against rows 4 and 9 selects {4}.
				if (!UseInlineMode && toSelect != null)
				{
					SelectedItemIds = toSelect.Where(a2 => a.Any(a3 => a3.__Id == a2)).ToArray();
				}
			});
			// IsInUpdate is switched on from the OnTimeout callback rather than right away; the
			// continuation below turns it off again.
			task.OnTimeout(500, (a) => IsInUpdate = true);
			task.ContinueWith(a =>
			{
				// When rows arrive after a filtered empty list, the filter is turned off and on
				// again on the grid's dispatcher, so it is set again against the new rows.
				if (fromFilter && ChangesContainer.ItemList.Count > 0)
					GridModel?.Dispatcher?.BeginInvoke(new Action(() =>
					{
						if (GridModel != null && IsLocalMode)
						{
							GridModel.IsFilterEnabled = false;
							GridModel.IsFilterEnabled = true;
						}
					}));
				// The continuation has no options, so it resets the flag whatever the task's
				// outcome.
				IsInUpdate = false;
			});
			return task;
		}

		public void Search(string selectedText)
		{
			// Line breaks become spaces and the ends are trimmed, so " ab\ncd " becomes "ab cd".
			SearchString = selectedText.Replace('\n', ' ').Trim();
			IsPopupOpen = true;
		}
		#endregion Methods

		#region Properties

		public string SearchString
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		public bool IsPopupOpen
		{
			// While the field is read-only the popup reads as closed, and setting it stores false.
			get { return !IsReadOnly && GetValue<bool>(); }
			set { SetValue(value && !IsReadOnly); }
		}
		public abstract ERPViewActions ViewActions
		{ get; }

		public abstract object DataSource
		{
			get;
		}

		public abstract ExpandoObject[] SelectedItems
		{
			get;
			set;
		}

		public abstract int[] SelectedItemIds
		{
			get;
			set;
		}

		public override bool PreviewSwitchOnUpdate
		{
			get { return false; }
		}

		public MelnoTec.DMS.ClientPlugin.ERP.Scripting.JSModelContext ScriptContext
		{
			get { return Parent?.Model?.ScriptContext; }
		}

		public abstract EntityChangesContainer ChangesContainer
		{
			get;
		}

		public IEnumerable<ActionToolbarItemModel> Actions
		{
			get { return GetValue<IEnumerable<ActionToolbarItemModel>>(); }
			set { SetValue(value); }
		}

		public ObservableCollection<ActionToolbarItemModel> ToolbarActions
		{
			get { return GetValue<ObservableCollection<ActionToolbarItemModel>>(); }
			set { SetValue(value); }
		}

		/// <summary>
		/// Merges the new list into the existing collection instead of replacing it, so existing
		/// item instances are kept. Actions with no Action object count as shown. For a toolbar {A,
		/// B} and tba {B', C}, A is removed, B is updated from B', tba[0] is replaced by B, and C
		/// is appended, giving {B, C}.
		/// </summary>
		protected void UpdateToolbarActions(List<ActionToolbarItemModel> tba)
		{
			if (ToolbarActions == null)
				ToolbarActions = new ObservableCollection<ActionToolbarItemModel>(tba.Where(a => a.Action?.ShowInToolbar ?? true));
			else
			{
				if (!tba.Any())
				{
					// An empty input clears the toolbar but keeps the collection instance.
					ToolbarActions.Clear();
					return;
				}
				foreach (var action in ToolbarActions.ToArray())
				{
					// Removes entries that are no longer in the input or are now hidden from the
					// toolbar.
					if (!tba.Any(a => a.ActionName == action.ActionName && (a.Action?.ShowInToolbar ?? true)))
						ToolbarActions.Remove(action);
				}
				for (var i = 0; i < tba.Count; i++)
				{
					var action = tba[i];
					if (!(action.Action?.ShowInToolbar ?? true))
						continue;
					// New actions are appended at the end, so existing entries keep their position
					// even when the input order differs.
					var curr = ToolbarActions.FirstOrDefault(a => a.ActionName == action.ActionName);
					if (curr == null)
						ToolbarActions.Add(action);
					else
					{
						curr.Update(action);
						// Replacing the input entry with the kept instance leaves the caller's
						// list pointing at the objects the toolbar shows.
						tba[i] = curr;
					}
				}
			}
		}

		public virtual string GetActionFilter(ActionToolbarItemModel action)
		{
			return null;
		}

		public virtual void SetActionFilter(ActionToolbarItemModel action, string filter)
		{

		}

		/// <summary>
		/// Raised by CommitPending before the base commit runs.
		/// </summary>
		public event EventHandler CloseEdit;
		public virtual bool ShowFilter
		{
			get { return true; }
		}

		protected void ExcludeFromFilter(int? id)
		{
			// Does nothing once the grid model has been disposed.
			m_gridModel?.ExcludeObjectFromFilter(id);
		}

		public override void CommitPending()
		{
			CloseEdit?.Invoke(this, EventArgs.Empty);
			base.CommitPending();
		}

		/// <summary>
		/// Set by Dispose; the GridModel getter checks it before recreating the grid model.
		/// </summary>
		protected bool IsDisposed { get; private set; }

		public bool UseInlineMode
		{
			get { return GetValue<bool>(); }
			set
			{
				// Per-pixel scrolling is turned off in inline mode, and only when the value
				// actually changes and a grid model exists.
				if (SetValue(value))
					if (m_gridModel != null)
						m_gridModel.AllowPerPixelScrolling = !value;
			}
		}

		/// <summary>
		/// Bitwise AND of both sides: client AllowAll (3) with server AllowRefEdit (1) gives 1, so
		/// entries can be edited but the selection cannot change.
		/// </summary>
		public EditState EditStateCommon => EditStateClient & EditStateServer;
		public EditState EditStateClient
		{
			get { return GetValue<EditState>(); }
			set
			{
				if (SetValue(value))
				{
					// Dependent properties are notified and UpdateReadOnly runs only when the
					// stored value changes.
					RaisePropertiesChanged(new[] { nameof(EditStateCommon), nameof(IsReadOnly), nameof(IsRefEntryEditable), nameof(IsReadOnlyClient) });
					UpdateReadOnly();
				}
			}
		}

		public EditState EditStateServer
		{
			get { return GetValue<EditState>(); }
			protected set
			{
				if (SetValue(value))
				{
					RaisePropertiesChanged(new[] { nameof(EditStateCommon), nameof(IsReadOnly), nameof(IsRefEntryEditable), nameof(IsReadOnlyServer) });
					UpdateReadOnly();
				}
			}
		}

		/// <summary>
		/// Bit 1 allows editing the referenced entries, bit 2 allows changing which entries are
		/// referenced, and AllowAll sets both; IsReadOnly and Hidden are both 0.
		/// </summary>
		[Flags]
		public enum EditState
		{
			IsReadOnly = 0,
			/// <summary>
			/// The name the field's change check uses for the server state that allows nothing.
			/// </summary>
			Hidden = IsReadOnly,
			AllowRefEdit = 1,
			AllowRefSelection = 2,
			AllowAll = 3
		}

		/// <summary>
		/// Looks at the read-only values: none gives AllowAll, all of them allowing read-only edit
		/// gives AllowRefEdit, and otherwise IsReadOnly. With three values, two of them read-only
		/// and only one of those allowing read-only edit, the result is IsReadOnly.
		/// </summary>
		protected EditState GetServerEditState(EntityReferenceValueModelBase[] values)
		{
			var incompleteValues = values?.Where(a => a.IsReadOnly);
			var inCompleteReadOnlyValues = incompleteValues.Where(a => a.AllowReadOnlyEdit);
			if (incompleteValues.Any())
			{
				if (inCompleteReadOnlyValues.Count() < incompleteValues.Count())
					return EditState.IsReadOnly;
				return EditState.AllowRefEdit;
			}
			return EditState.AllowAll;
		}

		public bool IsRefEntryEditable => EditStateCommon.HasFlag(EditState.AllowRefEdit);
		public bool IsRefEditable => EditStateCommon.HasFlag(EditState.AllowRefSelection);

		public override bool IsReadOnlyServer
		{
			// Only the selection bit counts, so a server state of AllowRefEdit (1) reads as
			// read-only.
			get { return !EditStateServer.HasFlag(EditState.AllowRefSelection); }
			// Setting maps true to 0 and false to AllowAll, so writing this property replaces an
			// AllowRefEdit-only state.
			protected set { EditStateServer = value ? EditState.IsReadOnly : EditState.AllowAll; }
		}

		public override bool IsReadOnlyClient
		{
			get { return !EditStateClient.HasFlag(EditState.AllowRefSelection); }
			set { EditStateClient = value ? EditState.IsReadOnly : EditState.AllowAll; }
		}

		public virtual bool HasDocumentColumns
			=> m_gridModel?.GridColumns?.Any() == true && m_gridModel.GridColumns.Any(a => a.IsAvailable && (ReferencePreviewModel.IsDocumentField(a) || ReferencePreviewModel.IsDirectoryField(a)));

		public ERPTranslationInfo TranslationInfo
		{
			get { return Field.ViewInfo.TranslationInfo; }
		}

		public DelegateCommand<object> EditCommand { get; private set; }

		public DelegateCommand<object> CreateCommand { get; private set; }

		#endregion Properties

		#region Methods
		protected bool IsEntityInPath()
		{
			var sourceId = ViewActions.SourceId;
			// Asks the owning model whether the source together with the selected ids is already
			// in its path; CanEditDialog then refuses view, edit, export and copy.
			return Parent.Model.IsEntityInPath(ViewActions.SourceId, SelectedItemIds);
		}

		/// <summary>
		/// A read-only owning model blocks every such action. A client read-only field lets only
		/// edit actions through, and only when the common state keeps AllowRefEdit.
		/// </summary>
		protected bool CanExecuteNonViewAction(ERPViewAction ac)
		{
			if (Parent.Model.IsReadOnly)
				return false;
			if (IsReadOnlyClient)
			{
				if (!IsRefEntryEditable || !IsEditAction(ac))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Only EditEntity, NewTab and CustomEdit count as edit actions; a null action or type does
		/// not.
		/// </summary>
		protected bool IsEditAction(ERPViewAction action)
		{
			if (action?.ActionType == null)
				return false;
			switch (action.ActionType)
			{
				case ERPActionType.EditEntity:
				case ERPActionType.NewTab:
				case ERPActionType.CustomEdit:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Checks run in order, and each failing step returns false. An open child model blocks all
		/// actions. Selection-based action types need suitable selected ids, and the resolved
		/// action must match the pending action of each selected entity.
		/// </summary>
		public bool CanEditDialog(ERPViewAction action)
		{
			if (action == null)
				return false;
			if (action.ActionType != ERPActionType.ViewEntity && !CanExecuteNonViewAction(action))
				return false;
			if (ChildModel != null)
				return false;
			// CustomEdit and Group need at least one selected id, and exactly one when
			// SingleEntityOnly is set.
			if (action.ActionType == ERPActionType.CustomEdit || action.ActionType == ERPActionType.Group)
			{
				if (SelectedItemIds == null || SelectedItemIds.Length == 0)
					return false;
				if (action.SingleEntityOnly && SelectedItemIds.Length != 1)
					return false;
			}
			if (action.ActionType == ERPActionType.NewTab)
			{
				// A null selection passes here, but an empty array or several ids do not.
				if (SelectedItemIds != null && SelectedItemIds.Length != 1)
					return false;
			}
			else if (action.ActionType == ERPActionType.ViewEntity || action.ActionType == ERPActionType.EditEntity || action.ActionType == ERPActionType.Export || action.ActionType == ERPActionType.CopyEntity)
			{
				if (SelectedItemIds == null || SelectedItemIds.Length == 0 || IsEntityInPath())
					return false;
				// Export is refused while any selected entity has a pending action reference in
				// ChangesContainer.
				if (action.ActionType == ERPActionType.Export && ChangesContainer.EntityActions.Any(a => Enumerable.Contains(SelectedItemIds, a.Id) && a.ActionReference.HasValue))
					return false;
				// The action is replaced by the one resolved for the selection, and the checks
				// that follow use that one.
				action = this.GetAction(action, SelectedItemIds);
				if (action == null)
					return false;
				if (action.SingleEntityOnly && SelectedItemIds.Length != 1)
					return false;
			}

			// In inline mode, with several items selected, the default edit action of the first
			// item is refused.
			if (SelectedItemIds?.Length > 1 && UseInlineMode && action.ActionType == ERPActionType.EditEntity && action == ViewActionHelper.GetDefaultEntityAction(ViewActions, Parent.Addon, SelectedItems.FirstOrDefault(), false))
				return false;

			// These action types skip the selection-based checks below.
			if (action.ActionType == ERPActionType.CreateEntity || action.ActionType == ERPActionType.AddFile || action.ActionType == ERPActionType.BusinessAction)
				return true;

			// Any exception in the checks below, for example a null selection, turns into false.
			try
			{
				// Each selected item must hold the boolean true in the condition field.
				if (!string.IsNullOrEmpty(action.ConditionField))
				{
					foreach (ExpandoObject item in SelectedItems)
					{
						var value = EntityCopyHelper.GetValue(item, action.ConditionField);
						if (value == null || !(value is bool) || !(bool)value)
							return false;
					}
				}
				// Any selected item flagged as deleted blocks the action.
				foreach (ExpandoObject obj in SelectedItems)
				{
					var value = EntityCopyHelper.GetValue(obj, ERPField.Name_IsDeleted);
					if (value != null && value is bool && (bool)value)
						return false;
				}
				// For each id, no pending entry or no action reference passes, as does the same
				// dialog reference. If a pending entity has dialog 5 and the action uses dialog 8,
				// it passes only when the view action for dialog 5 has the same compatibility
				// value as this action.
				if (SelectedItemIds.All(a =>
				{
					var entity = ChangesContainer.EntityActions.FirstOrDefault(a2 => a2.Id == a);
					if (entity == null)
						return true;
					if (!entity.ActionReference.HasValue)
						return true;
					if (entity.ActionReference == action.DialogRef)
						return true;
					if (action.ActionCompatiblity.HasValue && ViewActions.ViewActions.FirstOrDefault(a3 => a3.DialogRef == entity.ActionReference)?.ActionCompatiblity == action.ActionCompatiblity)
						return true;
					return false;
				}))
				{
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		protected ERPViewAction GetDefaultAction()
		{
			return ReferenceValueModelExt.GetDefaultAction(this, SelectedItemIds, null);
		}

		public EntityEditModel GetModel(ERPViewAction action, bool isCreate, bool noAsyncLoad = false, object actionParam = null, params int[] entities)
		{
			// Forwards to ReferenceValueModelExt.GetModel in its own argument order; entity ids
			// come last as params here.
			return ReferenceValueModelExt.GetModel(this, action, entities, false, noAsyncLoad, isCreate, actionParam);
		}

		protected void DoEditDialogAsync(ERPViewAction action, bool isCreate, object actionParam)
		{
			// The returned task is not awaited, so this returns before the dialog work finishes.
			DoEditDialog(action, isCreate, actionParam);
		}

		/// <summary>
		/// Returns true when anything was saved, and false when the action is not allowed, the file
		/// query is cancelled, no files are chosen or an exception occurs.
		/// </summary>
		protected async Task<bool> DoEditDialogInternal(ERPViewAction action, bool isCreate, object actionParam)
		{
			if (!CanEditDialog(action))
				return false;
			EntityEditModel model = null;
			try
			{
				// The root model's helper service supplies the dispatcher and window for the file
				// query.
				var rootModel = Parent.Model;
				while (rootModel.ParentModel != null)
					rootModel = rootModel.ParentModel;

				// The finally block resets this flag on every path, early returns included.
				Parent.Model.InEdit = true;
				bool showEditDialog;
				string toCreate = null;
				List<string> files = new List<string>();
				if (action.ActionType == ERPActionType.AddFile)
				{
					// The file query also decides whether a dialog is shown and which field, if
					// any, receives the files.
					if (!ViewActionHelper.QueryFilesToAdd(action, null, Parent.Addon, rootModel.HelperService.ThreadDispatcher, rootModel.HelperService.CurrentWindow, files, out showEditDialog, out toCreate))
						return false;
					if (files.Count == 0)
						return false;
				}
				else
				{
					showEditDialog = action.ShowDialog;
				}
				var progressWindowMessage = new WaitWindowStatus();
				if (isCreate)
					progressWindowMessage.WaitMessage = tr._("Opening entity ...");
				else progressWindowMessage.WaitMessage = tr._("Loading details ...");


				// Builds the model on a thread pool thread; the code after WaitWindow.Show uses
				// the model assigned here.
				var loadTask = Task.Run(() =>
				 {
					 // With a target field, each file gets its own temporary model that uploads
					 // the file into that document field and gives up its new entities. One
					 // combined model is then built for all of them.
					 if (!string.IsNullOrEmpty(toCreate))
					 {
						 var newEntities = new List<ERPEntity>();
						 foreach (var file in files)
						 {
							 if (string.IsNullOrEmpty(file))
								 continue;
							 try
							 {
								 model = GetModel(action, isCreate, false, actionParam);
								 // If the field is not a document property, no file is uploaded,
								 // but the model's entities are still collected.
								 var documentProperty = model.FieldList.FirstOrDefault(a => a.FieldName == toCreate) as EntityDocumentPropertymodel;
								 if (documentProperty != null)
								 {
									 using (var fileStream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
									 {
										 documentProperty.UploadFileInternal(System.IO.Path.GetFileName(file), fileStream, true);
									 }
								 }
								 newEntities.AddRange(model.GetCurrentEntities(true));
							 }
							 finally
							 {
								 // Each per-file model is disposed even when the upload throws;
								 // the exception still leaves the task.
								 if (model != null)
									 model.Dispose();
								 model = null;
							 }

						 }
						 if (newEntities.Any())
						 {
							 model = GetModelForCreatedEntities(action, newEntities.ToArray(), actionParam);
							 // Without a dialog the combined model is saved at once; the save
							 // argument is true when the action has a DialogAction.
							 if (!showEditDialog)
							 {
								 model.PerformSave(!string.IsNullOrEmpty(action.DialogAction));
								 m_changed = true;
							 }
						 }
					 }
					 else
						 model = GetModel(action, isCreate, false, actionParam);
				 });
				WaitWindow.Show(progressWindowMessage, loadTask, Parent.Model.HelperService);
				if (showEditDialog)
				{
					await ShowEditDialog(model);
					m_changed = model?.HasSaved == true || m_changed;
				}
				// The dialog action runs whether or not a dialog was shown, using the parent's
				// helper service.
				if (!string.IsNullOrEmpty(action.DialogAction))
				{
					model.HelperService = Parent.Model.HelperService;
					model.DoExecuteAction(action.DialogAction);
				}
				return m_changed || model?.HasSaved == true;
			}
			catch (Exception ex)
			{
				// The error is logged and the message of ex.Unwrap() is shown to the user.
				Logging.WriteException(ex);
				ShowError(ex.Unwrap().Message);
				return false;
			}
			finally
			{
				Parent.Model.InEdit = false;
				// Disposal errors are logged and swallowed, so they cannot hide the method's
				// result.
				try
				{
					if (model != null)
						model.Dispose();
					model = null;
				}
				catch (Exception ex)
				{
					Logging.WriteException(ex);
				}
			}
		}
		internal async Task ShowEditDialog(EntityEditModel model)
		{
			var rootModel = Parent.Model;
			while (rootModel.ParentModel != null)
				rootModel = rootModel.ParentModel;
			// Embedded path: it climbs past every AdornerDecorator tagged as a detail editor so
			// the dialog is hosted above nested detail editors.
			if (Parent.Model.EmbeddedDialog != null)
			{
				var parentContol = rootModel.HelperService.GetParentOfType<AdornerDecorator>();
				if (parentContol != null)
				{
					if (parentContol.Tag?.ToString() == ERPControlExtension.DetailEditorControlTag)
						do
						{
							var decorator = MelnoTec.Common.WPF.HelperServiceExt.GetParentOfType<System.Windows.Documents.AdornerDecorator>(parentContol);
							if (decorator == null)
								break;
							parentContol = decorator;
						}
						while (parentContol.Tag?.ToString() == ERPControlExtension.DetailEditorControlTag);
				}
				var oldEmbedded = Parent.Model.EmbeddedDialog as EmbeddedEntityEditDialog;
				// Reuses the child dialog of the current embedded dialog, or creates a new one
				// that is detached after it closes.
				var dialog = oldEmbedded?.GetChildDialog();
				dialog ??= new EmbeddedEntityEditDialog();
				dialog.Owner = rootModel.HelperService.CurrentWindow;
				dialog.DataContext = model;
				try
				{
					// If the layout fails to load, a message is shown and no dialog opens.
					model?.InitLayoutCtrl();
				}
				catch (Exception ex)
				{
					MelnoTec.Common.Logging.WriteException(ex);
					rootModel.HelperService.ShowMessage(tr._(@"Die Konfiguration des Formularlayouts konnte nicht geladen werden."), tr._("ERP"));
					return;
				}
				model.InitPreviewController(rootModel.HelperService);
				model.EmbeddedDialog = dialog;
				await dialog.ShowDialog(Parent.Model.EmbeddedDialog, parentContol);
				dialog.DataContext = null;
				if (oldEmbedded == null)
					dialog.Detach();
			}
			else
			{
				// Without an embedded host the model opens in its own window, owned by the
				// parent's current window.
				EntityEditDialog dialog = new EntityEditDialog(rootModel.HelperService, model);
				model.InitPreviewController(new WpfParentWindow(dialog, false));
				WPFExtensions.ShowDialog(dialog, (Parent.Model.HelperService)?.CurrentWindow);
			}
		}
		internal EntityEditModel GetModelForCreatedEntities(ERPViewAction action, ERPEntity[] newEntities, object actionParam = null)
		{
			var chgcont = ChangesContainer.Parent;
			// Direct-edit fields get no lock dictionary. The container resolves actions per id set
			// from the given action, or from the default edit action in direct-edit mode.
			ERPLockDictionary lockDictionary = chgcont.Field.ViewInfo.DirectEdit ? null : chgcont.Model.EntityLockDict;
			EntityReferencePropertyEntityContainer entityContainer;
			{
				if (!chgcont.Field.ViewInfo.DirectEdit)
					entityContainer = new EntityReferencePropertyEntityContainer(this, action, (ids) => this.GetAction(action, ids));
				else
					entityContainer = new EntityReferencePropertyEntityContainer(this, action, (ids) => this.GetAction(ViewActionHelper.GetDefaultEditAction(ViewActions, chgcont.Addon), ids));
			}

			return new EntityEditModel(chgcont.Addon, chgcont.Dispatcher, lockDictionary,  true, newEntities, entityContainer, chgcont.Model,dialog:null,false, false, false, actionParam);
		}

		private void ShowError(string message)
		{
			// Falls back to a plain error box when no helper service is set.
			if (Parent.Model.HelperService != null)
				Parent.Model.HelperService.Show(message, tr._("ERP"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			else
				Message.ErrorBox(null, message, tr._("ERP"));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The handler is removed before the grid model is disposed. IsDisposed is set even
				// when disposing is false, which stops the GridModel getter from recreating it.
				if (m_gridModel != null)
					EntityPropertyList.RemoveHandler<EditReferenceModel, EventArgs>(m_gridModel, nameof(ERPGridModelBase.GridSelectionChanged), gridModel_GridSelectionChanged);
				m_gridModel?.Dispose();
				m_gridModel = null;
			}
			IsDisposed = true;
			base.Dispose(disposing);
		}
		/// <summary>
		/// Notifies the owning model only when the single selected id changes. The flag passed is
		/// true unless the grid is loaded and exactly one item is selected; a move from 3 to 5 in a
		/// loaded grid passes false.
		/// </summary>
		private void gridModel_GridSelectionChanged(object sender, EventArgs e)
		{
			int? currentId = null;
			if (SelectedItemIds.Length == 1)
				currentId = SelectedItemIds.FirstOrDefault();
			if (currentId != m_lastSelectionId)
			{
				Parent?.Model?.OnPropertyChanged(this, !(m_gridModel?.IsGridLoaded == true && currentId.HasValue) || (currentId == m_lastSelectionId));
				m_lastSelectionId = currentId;
			}
		}

		/// <summary>
		/// Mirrors the value to the grid's loading indicator in local mode and posts it to the grid
		/// dispatcher when called from another thread. The queued action reads IsInUpdate again, so
		/// the latest value applies.
		/// </summary>
		bool IsInUpdate
		{
			get { return GetValue<bool>(); }
			set
			{
				if (SetValue(value))
				{
					if (GridModel?.Dispatcher?.CheckAccess() == false)
						GridModel?.Dispatcher?.BeginInvoke(new Action(() =>
						{
							if (GridModel != null && IsLocalMode)
								GridModel.ShowLoading = IsInUpdate;
						}));
					else
					{
						if (GridModel != null && IsLocalMode)
							GridModel.ShowLoading = IsInUpdate;
					}
				}
			}
		}
		/// <summary>
		/// Turning the multi-set off while entity actions are pending needs the user's
		/// confirmation; other changes pass.
		/// </summary>
		protected override bool CanChangeMultiSet(bool? value) => value != false || !ChangesContainer.EntityActions.Any() || AskIfChangeMultiSet();
		private bool AskIfChangeMultiSet()
		{
			// Called off the UI thread, it re-enters itself synchronously on the dispatcher and
			// returns that answer. With no helper service the change is allowed.
			if (Parent.Model?.HelperService?.ThreadDispatcher?.CheckAccess() == false)
			{
				var result = false;
				Parent.Model.HelperService.ThreadDispatcher.Invoke(() =>
				{
					result = AskIfChangeMultiSet();
				});
				return result;
			}
			return Parent.Model.HelperService == null || Parent.Model.HelperService.ShowMessage(tr._("Do you want to drop unsaved changes?"), tr._("Revert changes"), MessageButton.YesNo, MessageIcon.Warning) == MessageResult.Yes;
		}
		#endregion Methods
	}
}
