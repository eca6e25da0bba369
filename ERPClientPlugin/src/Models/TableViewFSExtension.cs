namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	using System.Linq;
	using MelnoTec.ERP.Connection;

	/// <summary>
	/// frontstage extension based on TableViewModel selections
	/// </summary>
	/// <remarks>
	/// This is used to enable actions only if one entity is selected regardless of color etc.
	/// It's not designed for heavy lifting.
	/// </remarks>
	internal class TableViewFSExtension
		: EntityFSExtensionBase
	{
		/// <summary>
		/// Read on every frontstage query, so GetEntity always reflects the current selection.
		/// </summary>
		private readonly TableViewModel _tableViewModel;

		/// <summary>
		/// Initializes a new instance of the TableViewFSExtension class with the specified connection addon, reference
		/// identifier, field name, and table view model.
		/// </summary>
		/// <param name="addon">The connection addon used to manage connection-specific extensions. Cannot be null.</param>
		/// <param name="refId">The reference identifier associated with the table view. Must be a valid identifier for the referenced entity.</param>
		/// <param name="fieldName">The name of the field to be extended for frontstage operations. Cannot be null or empty.</param>
		/// <param name="model">The table view model instance that provides data and context for the extension. Cannot be null.</param>
		public TableViewFSExtension(ConnectionAddon addon, int refId, string fieldName, TableViewModel model)
			: base(addon, refId, fieldName)
		{
			this._tableViewModel = model;
		}

		/// <summary>
		/// Retrieves the single entity associated with the current selection, if exactly one entity is selected.
		/// </summary>
		/// <remarks>If multiple entities are selected or no entity is selected, this method returns null.
		/// The returned entity reflects the selection state of the table view model.</remarks>
		/// <returns>An ERPEntity object representing the selected entity, or null if no entity is selected or if multiple
		/// entities are selected.</returns>
		protected override ERPEntity GetEntity()
		{
			// Zero or several selected rows both yield null, which disables actions that need
			// exactly one record.
			if (_tableViewModel.SelectedEntities.Count == 1)
			{
				var entity = _tableViewModel.SelectedEntities.First();
				// Only the id is carried over; the stub is marked unchanged so nothing treats it
				// as a pending edit.
				return new ERPEntity() { Id = entity.__Id, State = EntityState.Unchanged };
			}

			return null;
		}
	}
}
