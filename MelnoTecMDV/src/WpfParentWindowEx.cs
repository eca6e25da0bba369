using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using MelnoTec.Common;
using MelnoTec.Common.WPF;

namespace TorroNix
{
	/// <summary>
	/// Methoden zum Umgang erweiterten WpfParentWindow
	/// </summary>
	class WpfParentWindowEx : ParentWindowEx
	{
		private Window window;
		private WindowInteropHelper helper;
		private IntPtr handle;
		private string type;
		private string id;

		public WpfParentWindowEx(Window window, string type)
		{
			this.window = window;
			this.type = type;
			if (this.window != null)
			{
				// Closing lets the base class veto the close; Closed clears the references
				// afterwards.
				this.window.Closing += Window_Closing;
				this.window.Closed += Window_Closed;
			}
		}

		/// <summary>
		/// Handle und Id des Fensters im UI-Thread ermitteln
		/// </summary>
		private void ReadPropertyData()
		{
			Invoke(() =>
			{
				if (window != null)
				{
					helper = new WindowInteropHelper(window);
					helper.EnsureHandle();
					handle = helper.Handle;
					id = $"Fenster:{handle}";
				}
			});
		}

		/// <summary>
		/// Fenstereigenschaften löschen
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			window.Closing -= Window_Closing;
			window.Closed -= Window_Closed;
			// The base class is told before the window reference is cleared, so handlers can still
			// reach it.
			OnClosed();
			window = null;
			helper = null;
			// The id is kept after close, so Id still returns the last known value.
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
		/// Prüfen, ob das Fenster geschlossen werden kann
		/// </summary>
		public override bool CanClose()
		{
			if (this.window == null)
				return true;
			// OwnedWindows is only readable on the dispatcher thread, hence the two paths with the
			// same visibility test.
			if (this.window.Dispatcher.CheckAccess())
				return !window.OwnedWindows.Cast<Window>().Any(w => w.IsVisible);
			else
			{
				// OwnedWindows muss im Dispatcher laufen
				bool canClose = false;
				window.Dispatcher.Invoke(() => canClose = !window.OwnedWindows.Cast<Window>().Any(w => w.IsVisible));
				return canClose;
			}
		}

		/// <summary>
		/// Dialog als Kindfenster einblenden
		/// </summary>
		public override bool? HostDialog(Window wnd)
		{
			if (Win32.GetParent(Handle) != IntPtr.Zero)
				return wnd.HostDialog(Handle);
			else
				return wnd.ShowDialog(window);
		}

		/// <summary>
		/// Reaction on close of window
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			bool cancel = OnClosing();
			// A cancel already set by another handler is kept; this handler can only add a cancel,
			// never undo one.
			e.Cancel = e.Cancel || cancel;
		}

		/// <summary>
		/// Typ des Parent-Window - application/browser/dialog
		/// </summary>
		public override string Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>
		/// Eindeutige Identität des Fensters
		/// </summary>
		public override string Id
		{
			get
			{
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
				// Unlike the plain WPF wrapper, a closed window skips the read and returns zero
				// directly.
				if (window != null && handle == IntPtr.Zero)
					ReadPropertyData();
				return handle;
			}
		}

		/// <summary>
		/// Ist ein Methodenaufruf via Invoke erforderlich
		/// </summary>
		public override bool InvokeRequired
		{
			get
			{
				return window?.Dispatcher.CheckAccess()==false;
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
		/// Methode im UI-Thread ausführen (nicht blockierend)
		/// </summary>
		public override Task InvokeAsync(Action action)
		{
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

		/// <summary>
		/// Fenster kann Fokus erhalten
		/// </summary>
		public override bool CanFocus
		{
			get
			{
				// Both visible and enabled are required; a window disabled by a modal dialog
				// cannot take focus.
				if ((window?.IsVisible ?? false) && (window?.IsEnabled ?? false))
					return true;
				return false;
			}
		}

		/// <summary>
		/// Fenster ist visible (Show() ausgeführt)
		/// </summary>
		public override bool Visible
		{
			get
			{
				return window?.IsVisible ?? false;
			}
		}

		/// <summary>
		/// Fenster hat den Fokus
		/// </summary>
		public override bool IsFocussed
		{
			get
			{
				return window?.IsActive ?? false;
			}
		}

		/// <summary>
		/// Fenster anzeigen
		/// </summary>
		public override void Show()
		{
			// Show and Close are called on the current thread without Invoke, so callers must
			// already be on the UI thread.
			window?.Show();
		}

		/// <summary>
		/// Fenster schließen
		/// </summary>
		public override void Close()
		{
			window?.Close();
		}

		/// <summary>
		/// Fenster aktivieren
		/// </summary>
		public override void Activate()
		{
			if (this.window != null)
			{
				Invoke(() =>
				{
					// Fenster aktivieren, kann eine exception auslösen, falls das Fenster noch nicht geladen wurde
					if (this.window.IsLoaded)
					{
						try
						{
							if (this.window.WindowState == WindowState.Minimized)
							{
								// A minimized window is restored first, since Activate alone does
								// not undo minimizing.
								Win32.ShowWindow(this.Handle, (uint)Win32.ShowWindowCommands.SW_RESTORE);
							}
							// When Activate returns false the window could not become foreground,
							// so the main service brings the window to the front instead.
							if (!this.window.Activate())
							{
								// Wenn das Fenster nicht im focus gesetzt werden kann, dann müssen alle Fenster des Managers in den vordergrund geholt werden.
								IPC.MainService.BringWindowToFrontSingle(this);
							}
						}
						catch (Exception ex)
						{
							// Failures are only logged so that OnActivated is still raised.
							Logging.WriteException(ex);
						}
					}
				});
				// Runs after the blocking Invoke, so activation has finished before listeners are
				// told.
				OnActivated();
			}
		}
	}
}
