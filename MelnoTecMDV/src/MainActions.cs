using System.Windows.Threading;
using MelnoTec.Common;

namespace TorroNix
{
	/// <summary>
	/// The client's main actions (add server or cloud, open or create a PAC file, about box, links, ...)
	/// and what they share.
	/// </summary>
	internal static partial class MainActions
	{
		/// <summary>
		/// System icons by file extension, shared by all views.
		/// </summary>
		public static SystemIconWrapper IconWrapper { get; } = new SystemIconWrapper();

		public static Dispatcher Dispatcher => System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
	}
}
