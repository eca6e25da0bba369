using DevExpress.Xpf.Core;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace MelnoTec.Common.WPF
{
	/// <summary>
	/// Themed message boxes owned by the window of the given element, or by the active window when
	/// no owner is given.
	/// </summary>
	public static class Message
	{
		/// <summary>
		/// Return handle to actual application window.
		/// </summary>
		/// <returns>Window handle.</returns>
		[DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
		internal static extern IntPtr GetActiveWindow();

		/// <summary>
		/// default Caption it the Windows name
		/// </summary>
		public static string defaultCaption = tr._("Unzerrissene Prüfprotokolle");

		/// <summary>
		/// Question box; Yes/No
		/// </summary>
		public static MessageBoxResult Question(FrameworkElement owner, string message)
			=> ShowMessageBox(owner, message, defaultCaption, MessageBoxButton.YesNo,
				MessageBoxImage.Question);

		/// <summary>
		/// Question box; Yes/No
		/// </summary>
		public static MessageBoxResult Question(FrameworkElement owner, string message,
			string caption)
			=> ShowMessageBox(owner, message, caption, MessageBoxButton.YesNo,
				MessageBoxImage.Question);

		/// <summary>
		/// Question box; Yes/No/Cancel
		/// </summary>
		public static MessageBoxResult QuestionCancel(FrameworkElement owner, string message)
			=> ShowMessageBox(owner, message, defaultCaption, MessageBoxButton.YesNoCancel,
				MessageBoxImage.Question);

		/// <summary>
		/// Question box; Ok/Cancel
		/// </summary>
		public static MessageBoxResult OkCancel(FrameworkElement owner, string message)
			=> ShowMessageBox(owner, message, defaultCaption, MessageBoxButton.OKCancel,
				MessageBoxImage.Asterisk);

		/// <summary>
		/// Info box; OK
		/// </summary>
		public static void Info(FrameworkElement owner, string message)
			=> ShowMessageBox(owner, message, defaultCaption, MessageBoxButton.OK,
				MessageBoxImage.Asterisk);

		/// <summary>
		/// Warning box; OK
		/// </summary>
		public static void Warning(FrameworkElement owner, string message)
			=> ShowMessageBox(owner, message, defaultCaption, MessageBoxButton.OK,
				MessageBoxImage.Exclamation);

		/// <summary>
		/// Warning box; OK
		/// </summary>
		public static void Warning(FrameworkElement owner, string message, string caption)
			=> ShowMessageBox(owner, message, caption, MessageBoxButton.OK,
				MessageBoxImage.Exclamation);

		/// <summary>
		/// Error box; OK
		/// </summary>
		public static void ErrorBox(FrameworkElement owner, string message)
			=> ShowMessageBox(owner, message, defaultCaption, MessageBoxButton.OK,
				MessageBoxImage.Hand);

		/// <summary>
		/// Error box; OK
		/// </summary>
		public static void ErrorBox(this FrameworkElement owner, string message, string caption)
			=> ShowMessageBox(owner, message, caption, MessageBoxButton.OK,
				MessageBoxImage.Hand);

		/// <summary>
		/// Global shortcut for messagebox
		/// </summary>
		/// <param name="message"> message to show</param>
		/// <returns>The button result of the dialog.</returns>
		public static MessageBoxResult ShowMessageBox(FrameworkElement owner,
			string message, string caption, MessageBoxButton buttons, MessageBoxImage image,
			MessageBoxResult defaultResult = MessageBoxResult.None,
			MessageBoxOptions options = MessageBoxOptions.None)
		{
			// WPF windows need an STA thread, so calls from other threads run on the owner's thread,
			// or without an owner on a new STA thread; Join blocks the caller until the dialog
			// closes, and the result is returned from there.
			if (owner != null && !owner.Dispatcher.CheckAccess())
				return owner.Dispatcher.Invoke(() => ShowMessageBox(owner, message, caption,
					buttons, image, defaultResult, options));
			if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
			{
				var retval = MessageBoxResult.None;
				var t = new Thread(() =>
				{
					retval = ShowMessageBox(owner, message, caption, buttons,
						image, defaultResult, options);
				});
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
				t.Join();
				return retval;
			}

			Logging.WriteDebug("DisplayMessageBox for >" + caption + "< with message \r\n" + message);

			// Without an owner the active Win32 window of the calling thread becomes the owner,
			// which on the new STA thread may be no window at all. Window.GetWindow returns null
			// for an element not in a window; the active window is then used.
			Window ownerWindow = (owner != null) ? Window.GetWindow(owner) : null;
			IntPtr handle = (ownerWindow != null) ? new
				WindowInteropHelper(ownerWindow).Handle
				: GetActiveWindow();

			ThemedMessageBoxWindow box = new ThemedMessageBoxWindow
			{
				Text = message,
				Title = caption,
				Image = ThemedMessageBox.GetMessageBoxIcon(image, false),
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				TitleAlignment = default(WindowTitleAlignment),
				ShowActivated = true,
				FlowDirection = options == MessageBoxOptions.RtlReading ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
				TextAlignment = options == MessageBoxOptions.RightAlign ? TextAlignment.Right : TextAlignment.Left,
			};
			// The box is shown modally against the native handle; its button result is read only
			// after it closes.
			DialogOwnerForm.ShowMessageBox(box, buttons, defaultResult, handle);

			return box.DialogButtonResult;
		}
	}
}
