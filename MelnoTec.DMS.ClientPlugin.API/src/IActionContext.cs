using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// The context of the actions to be queried
	/// </summary>
	public interface IActionContext
	{
		/// <summary>
		/// Parent window for actions (if needed)
		/// </summary>
		IParentWindow ParentWindow { get; }

		/// <summary>
		/// Get the parent folder of the SelectedItems
		/// </summary>
		ISystemItem Parent { get; }

		/// <summary>
		/// List of selected items
		/// </summary>
		IEnumerable<ISystemItem> SelectedItems { get; }

		/// <summary>
		/// true if no other plugin will return actions
		/// </summary>
		bool Exclusive { get; }
		/// <summary>
		/// Announces if files are displayed in the curren client context as hidden or not
		/// </summary>
		ItemVisibility ItemVisibility { get; }
	}
}
