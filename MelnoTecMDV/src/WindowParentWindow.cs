using System;
using System.Threading.Tasks;
using System.Windows;

namespace TorroNix
{
	/// <summary>
	/// Methoden zum Umgang mit einem eigenen WindowParentWindow
	/// </summary>
	internal class WindowParentWindow : ParentWindow
	{
		private MelnoTec.Common.IWindow window;
		private string id;

		public WindowParentWindow(MelnoTec.Common.IWindow window)
		{
			this.window = window;
			// The id is taken once from the handle at construction, so it keeps that value even if
			// the wrapped window later reports another handle.
			this.id = $"Fenster:{Handle}";
		}

		/// <summary>
		/// Zeige eine Nachricht als Dialog
		/// </summary>
		public override MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
		{
			// Shown through the base class helper because this wrapper has no WPF window to pass
			// as owner.
			return InternalShowMessageBox(message, caption, button, image, defaultResult);
		}

		/// <summary>
		/// Eindeutige Identität des Fensters
		/// </summary>
		public override string Id
		{
			get
			{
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
				return this.window.Handle;
			}
		}

		/// <summary>
		/// Ist ein Methodenaufruf via Invoke erforderlich
		/// </summary>
		public override bool InvokeRequired
		{
			get
			{
				return this.window.InvokeRequired;
			}
		}

		/// <summary>
		/// Methode im UI-Thread ausführen (blockierend)
		/// </summary>
		public override void Invoke(Action action)
		{
			// Every thread call is passed straight to the wrapped window, which decides itself
			// whether marshalling is needed.
			this.window.Invoke(action);
		}

		/// <summary>
		/// Methode im UI-Thread ausführen (blockierend)
		/// </summary>
		public override T Invoke<T>(Func<T> action)
		{
			return this.window.Invoke(action);
		}

		/// <summary>
		/// Methode im UI-Thread ausführen (nicht blockierend)
		/// </summary>
		public override Task InvokeAsync(Action action)
		{
			return this.window.InvokeAsync(action);
		}

		/// <summary>
		/// Methode im UI-Thread ausführen (nicht blockierend)
		/// </summary>
		public override Task<T> InvokeAsync<T>(Func<T> action)
		{
			return this.window.InvokeAsync(action);
		}
	}
}
