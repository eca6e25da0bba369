/*
 * Adapts a WinForms control to the plugin's parent-window interface, using the handle of the form
 * that contains the control. If the control has no handle yet, handle and id are filled in later
 * by whichever of HandleCreated or VisibleChanged first yields a non-zero form handle, and both
 * subscriptions are then dropped. Invoke calls are marshalled through the control, and WPF dialogs
 * are hosted on the form handle.
 */
using System.Windows.Forms;

namespace TorroNix
{
    /// <summary>
    /// Wraps a MelnoTec.DMS.ClientPlugin.API.IParentWindow around a Control/WinForms Control
    /// </summary>
    class FormsControlParentWindow : ParentWindow
    {
        private Control _control;
        private string _id;
        private nint _handle = System.IntPtr.Zero;
        public FormsControlParentWindow(Control ctrl)
        {
            this._control = ctrl;
            if (this._control.IsHandleCreated)
            {
                // The handle comes from FindForm, so a control not yet placed on a form gives zero
                // and leaves _id unset.
                this._handle = this.GetFormHandle();
                if (this._handle != System.IntPtr.Zero)
                {
                    // The id ends with the handle's numeric value as text.
                    this._id = ap.atn(56708672) + this._handle.ToString();
                }
            }
            else
            {
                this._control.HandleCreated += this.OnHandleCreated;
                this._control.VisibleChanged += this.OnVisibleChanged;
            }
        }

        /// <summary>
        /// Implementation of IParentWindow.ShowMessage()
        /// </summary>
        public override System.Windows.MessageBoxResult ShowMessage(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage image, System.Windows.MessageBoxResult defaultResult)
        {
            return base.InternalShowMessageBox(message, caption, button, image, defaultResult);
        }

        /// <summary>
        /// Keeps listening until a non-zero form handle appears, because a control may be placed on
        /// a form only after it becomes visible.
        /// </summary>
        private void OnVisibleChanged(object _, System.EventArgs __)
        {
            this._handle = this.GetFormHandle();
            if (this._handle != System.IntPtr.Zero)
            {
                this._id = ap.atn(56708672) + this._handle.ToString();
                this._control.VisibleChanged -= this.OnVisibleChanged;
                this._control.HandleCreated -= this.OnHandleCreated;
            }
        }

        private void OnHandleCreated(object _, System.EventArgs __)
        {
            // Unsubscribes itself at once even if the form handle is still zero, leaving
            // VisibleChanged as the only remaining way to set _id.
            this._control.HandleCreated -= this.OnHandleCreated;
            this._handle = this.GetFormHandle();
            if (this._handle != System.IntPtr.Zero)
            {
                this._id = ap.atn(56708672) + this._handle.ToString();
                this._control.VisibleChanged -= this.OnVisibleChanged;
            }
        }

        public override string Id
        {
            get
            {
                // A fixed fallback id is returned until a form handle has been found.
                return _id ?? ap.atn(56708725);
            }
        }

        private nint GetFormHandle()
        {
            // Off the UI thread the lookup is marshalled through GetHandle, which reads Handle and
            // so comes back into this method on the control's thread.
            if (this.InvokeRequired)
            {
                return this.Invoke<nint>(this.GetHandle);
            }

            return this._control?.FindForm()?.Handle ?? System.IntPtr.Zero;
        }

        /// <summary>
        /// Uses the cached handle when known, otherwise asks the form again on every read without
        /// caching the result.
        /// </summary>
        public override nint Handle { get => this._handle != System.IntPtr.Zero ? this._handle : this.GetFormHandle(); }
        public override bool InvokeRequired { get => this._control?.InvokeRequired ?? false; }

        public override void Invoke(System.Action action)
        {
            this._control.Invoke(action);
        }

        public override T Invoke<T>(System.Func<T> action)
        {
            return (T)this._control.Invoke(action);
        }

        public override System.Threading.Tasks.Task InvokeAsync(System.Action action)
        {
            // Wraps BeginInvoke/EndInvoke in a Task that completes once the action has run on the
            // control's thread.
            return System.Threading.Tasks.Task.Factory.FromAsync(this._control.BeginInvoke(action), new System.Func<System.IAsyncResult, object>((a) => this._control.EndInvoke(a)));
        }

        public override System.Nullable<bool> HostDialog(System.Windows.Window wnd)
        {
            return MelnoTec.Common.WPF.WPFExtensions.HostDialog(wnd, this.Handle);
        }

        private nint GetHandle() { return Handle; }
    }
}
