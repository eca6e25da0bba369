using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
	/// <summary>
	/// Base of the client's window wrappers (WPF window, Forms form or control, tab, plug-in host window):
	/// one way to show dialogs and message boxes over a window and to run code on its UI thread.
	/// </summary>
	internal abstract class ParentWindow : IParentWindow, MelnoTec.Common.IWindow
	{
		public abstract string Id { get; }

		public abstract IntPtr Handle { get; }

		public virtual bool InvokeRequired => false;

		public abstract void Invoke(Action action);

		public abstract T Invoke<T>(Func<T> action);

		public abstract Task InvokeAsync(Action action);

		/// <summary>
		/// Runs the function through <see cref="InvokeAsync(Action)"/> and hands its result on.
		/// </summary>
		public virtual Task<T> InvokeAsync<T>(Func<T> action)
		{
			T result = default(T);
			return InvokeAsync(() => { result = action(); }).ContinueWith(t =>
			{
				t.Wait();
				return result;
			});
		}

		/// <summary>
		/// Shows the form modally over this window's handle.
		/// </summary>
		public virtual DialogResult HostDialog(Form form)
		{
			if (InvokeRequired)
				return Invoke(() => HostDialog(form));
			return form.ShowDialog(this);
		}

		/// <summary>
		/// Shows the WPF window modally over this window's handle.
		/// </summary>
		public virtual bool? HostDialog(Window wnd)
		{
			if (InvokeRequired)
				return Invoke(() => HostDialog(wnd));
			return wnd.ShowDialog(Handle);
		}

		public abstract MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button,
			MessageBoxImage image, MessageBoxResult defaultResult = MessageBoxResult.None);

		/// <summary>
		/// Shows a message box on this window's UI thread; the thread's active window (this one) owns it.
		/// </summary>
		protected MessageBoxResult InternalShowMessageBox(string message, string caption, MessageBoxButton button,
			MessageBoxImage image, MessageBoxResult defaultResult)
		{
			if (InvokeRequired)
				return Invoke(() => InternalShowMessageBox(message, caption, button, image, defaultResult));
			return Message.ShowMessageBox(null, message, caption, button, image, defaultResult);
		}
	}
}
