using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Interface to an action
	/// </summary>
	public interface IMenuAction : IAction
	{
		/// <summary>
		/// Icon for the menu action
		/// </summary>
		ImageSource Icon { get; }
		/// <summary>
		/// name available in client image resources
		/// </summary>
		string IconName { get; }
		/// <summary>
		/// To combine with IsChecked
		/// </summary>
		bool SupportsCheck { get; }
		/// <summary>
		/// To combine with SupportsCheck
		/// </summary>
		bool IsChecked { get; }
		/// <summary>
		/// Determine if this item is the default item
		/// </summary>
		bool IsDefault { get; }
	}

}
