namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	using MelnoTec.Common;
	using MelnoTec.DMS.ClientPlugin.API;
	using MelnoTec.ERP.Connection;
	using Newtonsoft.Json;
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;
	using Properties;

	/// <summary>
	/// Represents an action entity container for a table view model that manages entity actions and context.
	/// </summary>
	/// <remarks>This class extends ActionEntityContainer to provide specialized behaviors for table view
	/// scenarios, including entity selection and reloading. It coordinates with the
	/// TableViewModel to handle actions such as create and edit, and pre-fills the selected scheduler
	/// interval into newly created entities.</remarks>
	internal class TableViewActionEntityContainer
		: ActionEntityContainer
	{
		/// <summary>
		/// Held for the container's lifetime; every override below forwards to this model, so none
		/// of them tolerates a null model even though the constructor checks for one.
		/// </summary>
		private readonly TableViewModel _model;

		/// <summary>
		/// Initializes a new instance of the TableViewActionEntityContainer class with the specified model and action
		/// providers.
		/// </summary>
		/// <param name="model">The TableViewModel instance that provides context, helper services, and entity actions for the container. Cannot be
		/// null.</param>
		/// <param name="createAction">The ERPViewAction responsible for creating new entities. Can be null if entity creation is not supported.</param>
		/// <param name="editAction">The ERPViewAction responsible for editing existing entities. Can be null if entity editing is not supported.</param>
		public TableViewActionEntityContainer(TableViewModel model, ERPViewAction createAction, ERPViewAction editAction)
			: base(model.HelperService, createAction, editAction)
		{
			_model = model;
			if (_model != null)
			{
				// A weak handler so the model's reload event does not keep this container alive
				// after its view is gone.
				WeakEventManager<ERPGridModelBase, EventArgs>.AddHandler(_model, nameof(TableViewModel.DataSourceReloaded), GridModel_DataSourceReloaded);
			}
		}


		/// <summary>
		/// Gets the connection add-on associated with this instance.
		/// </summary>
		public override ConnectionAddon Addon => _model.Addon;

		/// <summary>
		/// Selects an entity by its key and sets focus if specified.
		/// </summary>
		/// <param name="key">The key of the entity to select. This value identifies the entity to be selected.</param>
		/// <param name="focus">A value indicating whether the selected entity should receive focus.</param>
		/// <param name="values">Additional values passed on to the table view model. Can be null.</param>
		public override void SelectByKey(string key, bool focus, object[] values)
		{
			_model.SelectByKey(key, focus, values);
		}

		/// <inheritdoc/>
		public override Task<object[]> SelectByKeyAsync(string key, bool moveFocus, params object[] values)
		{
			return _model.SelectByKeyAsync(key, moveFocus, values);
		}

		/// <summary>
		/// Gets the collection of view actions associated with the table view.
		/// </summary>
		public override ERPViewActions ViewActions => _model.ViewActions;

		/// <summary>
		/// Gets the translation information associated with the current ERP view.
		/// </summary>
		public override ERPTranslationInfo TranslationInfo => _model.View.Info.TranslationInfo;

		/// <summary>
		/// Gets the view entity container associated with the current model.
		/// </summary>
		public override IViewEntityContainer ViewContainer => _model.ViewEntityContainer;

		/// <summary>
		/// Gets a value indicating whether this instance is a child container.
		/// </summary>
		public override bool IsChildContainer => false;

		/// <summary>
		/// Reloads the data source using the specified entity identifiers on the application's dispatcher thread.
		/// </summary>
		/// <remarks>This method should be called when the data source needs to be refreshed for the
		/// specified entities. The reload operation is performed on the UI thread to ensure proper synchronization
		/// with the user interface.</remarks>
		/// <param name="selectIds">An array of integer identifiers representing the entities to select after reloading.</param>
		protected override void ReloadDataSource(int[] selectIds)
		{
			// Queued on the model's dispatcher rather than run inline, so the reload happens on
			// the UI thread after the current action finishes; the ids are boxed because the
			// model's reload takes objects.
			_model.Dispatcher.BeginInvoke(new Action(() => _model.ReloadDataSource(selectIds.Cast<object>().ToArray())));
		}

		/// <inheritdoc />
		public override ERPEntity[] GetEntites(ERPViewAction action, params int[] entityIds)
		{
			var ret = base.GetEntites(action, entityIds);
			// Only new records and clones get the calendar span; edited records keep their stored
			// dates.
			if (action.ActionType == ERPActionType.Create || action.ActionType == ERPActionType.CreateClone)
			{
				foreach(var entity in ret)
				{
					// Without scheduler information there is no start or end column to fill, so
					// the entities are returned untouched.
					if(entity != null && _model.SchedulerInformation != null)
					{
						// An invalid or empty selected span would write meaningless dates, so
						// nothing is filled in that case.
						if (_model.SelectedInterval.IsValid && !_model.SelectedInterval.IsEmpty)
						{
							// The table column path decides whether the field is bound at all, but
							// the property is looked up by its view column name.
							if (!string.IsNullOrEmpty(_model.SchedulerInformation.Start?.TableColumnPath))
							{
								// Only date-time properties that are not read-only are written; a
								// missing or differently typed field is skipped silently.
								var property = entity.Properties.FirstOrDefault(a => a.FieldName == _model.SchedulerInformation.Start?.ViewColumnName) as ERPEntityDateTimeProperty;
								if(property != null && property.IsReadOnly == false)
								{
									property.Value = _model.SelectedInterval.Start;
								}
							}
							// Start and end are filled independently, so a view with only a start
							// column still gets its start.
							if (!string.IsNullOrEmpty(_model.SchedulerInformation.End?.TableColumnPath))
							{
								var property = entity.Properties.FirstOrDefault(a => a.FieldName == _model.SchedulerInformation.End?.ViewColumnName) as ERPEntityDateTimeProperty;
								if (property != null && property.IsReadOnly == false)
								{
									property.Value = _model.SelectedInterval.End;
								}
							}
						}
					}
				}
			}

			return ret;
		}
	}
}
