using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using MelnoTec.Common.WPF;

namespace TorroNix
{
	/// <summary>
	/// Methoden zum Umgang mit einem WPF-Window
	/// </summary>
	/// <remarks>falls "window==null" ist "type==Application"</remarks>
	internal class WpfParentWindow : ParentWindow
	{
		Window window;
		WindowInteropHelper helper;
		IntPtr handle;
		string id;

		public WpfParentWindow(Window window)
		{
			this.window = window;
			if (this.window != null)
			{
				// Only the Closed event is watched; a window that is never closed keeps this
				// object reachable through the handler.
				this.window.Closed += Window_Closed;
			}
		}

		/// <summary>
		/// Fenstereigenschaften löschen
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			window.Closed -= Window_Closed;
			// After close the wrapper acts as having no window: Invoke runs inline and
			// InvokeRequired is false.
			window = null;
			helper = null;
			handle = IntPtr.Zero;
		}

		/// <summary>
		/// Zeige eine Nachricht als Dialog
		/// </summary>
		public override MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
		{
			if (InvokeRequired)
				return Invoke(() => ShowMessage(message, caption, button, image, defaultResult));
			else
				return Message.ShowMessageBox(window, message, caption, button, image, defaultResult, MessageBoxOptions.None);
		}

		/// <summary>
		/// Eindeutige Identität des Fensters
		/// </summary>
		public override string Id
		{
			get
			{
				// Id and handle are read lazily on the UI thread; while the window is null or
				// closed the read does nothing and stays null or zero.
				if (string.IsNullOrEmpty(this.id))
					ReadPropertyData();
				return this.id;
			}
		}

		/// <summary>
		/// Handle des Fensters
		/// </summary>
		public override IntPtr Handle
		{
			get
			{
				// A zero handle triggers a new read on every access, so after close each call goes
				// through ReadPropertyData again.
				if (this.handle == IntPtr.Zero)
					ReadPropertyData();
				return this.handle;
			}
		}

		private void ReadPropertyData()
		{
			Invoke(() =>
			{
				if (window != null)
				{
					helper = new WindowInteropHelper(window);
					// EnsureHandle creates the native window if it has not been shown yet, so the
					// handle is non-zero before the first Show.
					helper.EnsureHandle();
					handle = helper.Handle;
					id = $"Fenster:{handle}";
				}
			});
		}

		/// <summary>
		/// Ist ein Methodenaufruf via Invoke erforderlich
		/// </summary>
		public override bool InvokeRequired
		{
			get
			{
				// With no window this is false rather than null, so callers run actions on the
				// current thread.
				return window?.Dispatcher.CheckAccess() == false;
			}
		}

		/// <summary>
		/// Methode im UI-Thread ausführen (blockierend)
		/// </summary>
		public override void Invoke(Action action)
		{
			if (window == null)
				action();
			else
				window.Dispatcher.Invoke(action);
		}

		/// <summary>
		/// Methode im UI-Thread ausführen (blockierend)
		/// </summary>
		public override T Invoke<T>(Func<T> action)
		{
			if (window == null)
				return action();
			else
				return window.Dispatcher.Invoke(action);
		}

		/// <summary>
		/// Dialog als Kindfenster einblenden
		/// </summary>
		public override bool? HostDialog(Window wnd)
		{
			// A window with a native parent is embedded in another host, so the dialog is attached
			// by handle instead of by WPF owner.
			if (Win32.GetParent(Handle) != IntPtr.Zero)
				return wnd.HostDialog(Handle);
			else
				return wnd.ShowDialog(window);
		}

		/// <summary>
		/// Methode im UI-Thread ausführen (nicht blockierend)
		/// </summary>
		public override Task InvokeAsync(Action action)
		{
			// Without a window the action runs on a pool thread, not on any UI thread.
			if (window == null)
				return Task.Run(action);
			else
				return window.Dispatcher.InvokeAsync(action).Task;
		}

		/// <summary>
		/// Methode im UI-Thread ausführen (nicht blockierend)
		/// </summary>
		public override Task<T> InvokeAsync<T>(Func<T> action)
		{
			if (window == null)
				return Task.Run(action);
			else
				return window.Dispatcher.InvokeAsync(action).Task;
		}
	}
}
