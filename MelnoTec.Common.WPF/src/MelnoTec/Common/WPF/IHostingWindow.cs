using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace MelnoTec.Common.WPF
{
	/// <summary>
	/// Interface to hook application to self defined environment like embedding in different environments.
	/// </summary>
	public interface IHostingWindow : IWindow
	{
		/// <summary>
		/// Shows a form by handling this call to its own environment.
		/// </summary>
		/// <param name="form">The form.</param>
		/// <returns>Dialog result.</returns>
		System.Windows.Forms.DialogResult HostDialog(System.Windows.Forms.Form form);

		/// <summary>
		/// Shows a window by handling this call to its own environment.
		/// </summary>
		/// <param name="wnd">The window.</param>
		/// <returns>Dialog result.</returns>
		bool? HostDialog(Window wnd);
	}
}
