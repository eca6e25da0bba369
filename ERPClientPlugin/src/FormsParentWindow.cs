using System;
using System.Windows;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.ComponentModel;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using Message = MelnoTec.Common.WPF.Message;

// ReSharper disable LocalizableElement

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Wrapper around a WinForms window (may be NULL/empty).
	/// </summary>
	internal class FormsParentWindow : IParentWindow, IWin32Window
	{

		#region Private members

		private Form _Form;
		private IntPtr _Hwnd;
		private string _Tag;

		private readonly bool _UseDummyForm;
		#endregion

		#region CTor, DTor

		/// <summary>
		/// Initializes a new instance of the <see cref="FormsParentWindow"/> class.
		/// </summary>
		/// <param name="form">WinForms window object. May be NULL.</param>
		/// <param name="useDummyForm">
		/// If <c>true</c>, the WPF dialog will be attatched to a dummy input-transparent window instead
		/// of the provided form. This can be used to programmatically display a modal or non-modal dockable window
		/// in the Windows 10 WPF-Winforms-interop-hell.
		/// </param>
		public FormsParentWindow(Form form, bool useDummyForm = false)
		{
			_UseDummyForm = useDummyForm;
			_Form = form;
			if (form != null)
			{
				// Reading Handle creates the native window if needed. The tag uses the decimal
				// handle, e.g. 6699 gives "Dlg_Pack_6699". With a null form, Id stays null and
				// Handle stays Zero.
				_Hwnd = _Form.Handle;
				_Tag = "Dlg_Pack_" + _Hwnd;
				_Form.Closing += OnClosing;
				_Form.Closed += OnClosed;
			}
		}

		#endregion

		#region Events

		public event EventHandler Closed;
		public event CancelEventHandler Closing;

		/// <summary>
		/// Detaches from the form once it closes. Afterwards Handle is Zero, InvokeRequired is
		/// false and the Invoke members have no form.
		/// </summary>
		private void OnClosed(object sender, EventArgs e)
		{
			if (_Form != null)
			{
				_Form.Closing -= OnClosing;
				_Form.Closed -= OnClosed;
				Closed?.Invoke(this, EventArgs.Empty);
				_Form = null;
				_Hwnd = IntPtr.Zero;
			}
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			// Passes the same args through, so a subscriber setting Cancel stops the form closing.
			Closing?.Invoke(this, e);
		}

		#endregion

		#region Methods

		public DialogResult HostDialog(Form form)
		{
			return form.ShowDialog(_Form);
		}

		/// <summary>
		/// Displays a MessageBox.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="button">The buttons.</param>
		/// <param name="image">The icon image.</param>
		/// <param name="defaultResult">The default result.</param>
		/// <returns>The selected result.</returns>
		public MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
		{
			// Marshals to the form's UI thread before creating WPF windows.
			if (InvokeRequired)
				return Invoke(() => ShowMessage(message, caption, button, image, defaultResult));

			// Returned unchanged if the dummy window never loads.
			var result = defaultResult;
			var wnd = new DummyWindow();
			wnd.Loaded += (s, e) => {
				// Shown from Loaded so the dummy window exists as owner. Closing it ends
				// HostDialog.
				result = Message.ShowMessageBox(wnd, message, caption, button, image, defaultResult, System.Windows.MessageBoxOptions.None);
				wnd.Close();
			};
			wnd.HostDialog(Handle);

			return result;
		}

		/// <summary>
		/// Shows the WPF dialog.
		/// </summary>
		public bool? HostDialog(Window wnd)
		{
			return _UseDummyForm ? wnd.HostDialog(Handle) : wnd.ShowDialog(Handle);
		}

		#endregion

		#region IParentWindow

		/// <summary>
		/// ID-Tag of the parent window.
		/// </summary>
		public string Id => _Tag;

		public IntPtr Handle => _Hwnd;
		public bool InvokeRequired => _Form?.InvokeRequired ?? false;

		/// <summary>
		/// Requires a live form. _Form is null with a null form or after Closed.
		/// </summary>
		public void Invoke(Action action)
		{
			_Form.Invoke(action);
		}

		public T Invoke<T>(Func<T> action)
		{
			return (T) _Form.Invoke(action);
		}

		public Task InvokeAsync(Action action)
		{
			// EndInvoke rethrows exceptions from action, so they fault the returned task.
			Form form = _Form;
			return Task.Factory.FromAsync(form.BeginInvoke(action), a => form.EndInvoke(a));
		}

		public Task<T> InvokeAsync<T>(Func<T> action)
		{
			Form form = _Form;
			return Task.Factory.FromAsync(form.BeginInvoke(action), a => (T)form.EndInvoke(a));
		}

		public bool CanFocus => _Form?.CanFocus ?? false;
		public bool Visible => _Form?.Visible ?? false;

		public void Show()
		{
			_Form?.Show();
		}

		public void Close()
		{
			_Form?.Close();
		}

		public void Activate()
		{
			// Goes through Invoke, so it still needs a form even though the lambda checks for
			// null.
			Invoke(() => _Form?.Activate());
		}

		#endregion
	}
}
