using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Context menu item for the preview control
	/// </summary>
	public interface IContextMenuItemModel
	{
		/// <summary>
		/// for sorting
		/// </summary>
		int OrderIndex { get; }
		/// <summary>
		/// Text shown for the entry.
		/// </summary>
		string Name { get; }
		/// <summary>
		/// name available in client image resources
		/// </summary>
		string IconName { get; }
		/// <summary>
		/// action for this button
		/// </summary>
		ICommand Command { get; }
		/// <summary>
		/// use default highlight color for entry
		/// </summary>
		bool Highlight { get; }
		/// <summary>
		/// display dots only
		/// </summary>
		bool IsSeparator { get; }
		/// <summary>
		/// Visibility and enablement are separate, so an entry can be shown but greyed out.
		/// </summary>
		bool IsVisible { get; }
		bool IsEnabled { get; }
		string ToolTip { get; }
		/// <summary>
		/// Context actions for this button
		/// </summary>
		System.Collections.Generic.IEnumerable<IContextMenuItemModel> MenuActions { get; }
	}
}
