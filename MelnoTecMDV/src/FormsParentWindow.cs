/*
 * Adapts a WinForms form to the plugin's parent-window interface. Handle and id are captured once
 * in the constructor. When the form closes, the form reference and handle are cleared, after which
 * Invoke runs actions directly on the calling thread and InvokeAsync runs them on the thread pool.
 * A null form gives that direct behaviour from the start, with a null id.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using System.Windows;
using System.Windows.Forms;

namespace TorroNix
{
    /// <summary>
    /// Wraps a MelnoTec.DMS.ClientPlugin.API.IParentWindow around a WinForms Form
    /// </summary>
    class FormsParentWindow : ParentWindow
    {
        private Form _form;
        private nint _handle;
        private string _id;
        private bool _useDummyForm;
        public FormsParentWindow(Form form, bool useDummyForm = false)
        {
            // Chooses in HostDialog(Window) between the HostDialog and ShowDialog extensions on
            // the window.
            this._useDummyForm = useDummyForm;

            this._form = form;
            if (form != null)
            {
                // Reading Form.Handle creates the window handle if the form does not have one yet.
                this._handle = this._form.Handle;
                // The id ends with the handle's numeric value as text and keeps that value after
                // the form closes.
                this._id = ap.atn(56708672) + this._handle.ToString();
                this._form.Closed += this.OnFormClosed;
            }
        }

        private void OnFormClosed(object _, System.EventArgs __)
        {
            this._form.Closed -= this.OnFormClosed;
            this._form = null;
            // From here on Handle returns zero and the Invoke methods stop marshalling.
            this._handle = System.IntPtr.Zero;
        }

        public override string Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Implementation of IParentWindow.ShowMessage()
        /// </summary>
        public override MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            return base.InternalShowMessageBox(message, caption, button, image, defaultResult);
        }

        public override System.Windows.Forms.DialogResult HostDialog(Form form)
        {
            return form.ShowDialog(this._form);
        }

        public override System.Nullable<bool> HostDialog(Window wnd)
        {
            return this._useDummyForm ? wnd.HostDialog(Handle) : wnd.ShowDialog(Handle);
        }

        public override nint Handle { get => this._handle; }
        public override bool InvokeRequired { get => this._form?.InvokeRequired ?? false; }

        public override void Invoke(System.Action action)
        {
            if (this._form != null)
            {
                this._form.Invoke(action);
            }
            else
            {
                action.Invoke();
            }
        }

        public override T Invoke<T>(System.Func<T> action)
        {
            if (this._form != null)
            {
                return (T)this._form.Invoke(action);
            }
            else
            {
                return action.Invoke();
            }
        }

        public override System.Threading.Tasks.Task InvokeAsync(System.Action action)
        {
            if (this._form != null)
            {
                // Copied into a local so the EndInvoke callback still has the form even if
                // OnFormClosed clears the field in the meantime.
                Form form = this._form;
                return System.Threading.Tasks.Task.Factory.FromAsync(form.BeginInvoke(action), a => { form.EndInvoke(a); });
            }
            else
            {
                // Without a form there is no UI thread to marshal to, so the action runs on the
                // thread pool.
                return System.Threading.Tasks.Task.Run(action);
            }
        }
    }
}
