/*
 * Wraps a WPF Window so plugin code can use it as the parent for dialogs, message boxes and
 * cross-thread calls. While the window exists, work is marshalled through its Dispatcher. Once the
 * window closes, the Closed handler drops the window and its cached handle, and the Invoke
 * variants then run work directly on the caller's thread or, for the async ones, on the thread
 * pool. The native handle and the Id built from it are created lazily on first read, on the
 * window's thread. GetParentWindow picks this wrapper or a Windows Forms wrapper depending on how
 * a control is hosted.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Threading.Tasks;

using MelnoTec.Common.WPF;

using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    ////--------------------------------------------------------------------------
    #region --- public class WpfParentWindow ---
    ////--------------------------------------------------------------------------
    internal class WpfParentWindow : IParentWindow, IHostingWindow
    {
        ////----------------------------------------------
        private Window mWindow;

        private WindowInteropHelper mInteropHelper = null;
        /// <summary>
        /// Cached native handle, where IntPtr.Zero means not yet created or window closed. Handle
        /// retries creation for as long as it stays zero.
        /// </summary>
        private IntPtr mIntPtr = IntPtr.Zero;
        private string mId;

        /// <summary>
        /// When set, WPF dialogs are owned through the native handle instead of the Window object.
        /// </summary>
        private bool mUseDummyForm;
        ////----------------------------------------------
        #region --- public constructor ---
        public WpfParentWindow(Window window, bool useDummyForm = false)
        {
            mWindow = window;
            // A null window is allowed, and the wrapper then behaves as if the window were already
            // closed.
            if (mWindow != null)
                mWindow.Closed += OnClosed;
            mUseDummyForm = useDummyForm;
        }
        #endregion
        ////----------------------------------------------
        #region --- public methods ---
        private void InitHandle()
        {
            // Runs on the window's thread, since creating the handle touches the Window, which
            // only its Dispatcher thread may access.
            Invoke(InitHandleInternal);
        }
        public System.Windows.Forms.DialogResult HostDialog(System.Windows.Forms.Form form)
        {
            return form.ShowDialog(this);
        }
        public MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            // Re-enters itself on the Dispatcher thread, so the message box is shown on the
            // window's thread with mWindow as owner, which is null after close.
            if(InvokeRequired)
                return Invoke(() => ShowMessage(message, caption, button, image, defaultResult));
            return Message.ShowMessageBox(mWindow, message, caption, button, image, defaultResult);
        }
        public bool? HostDialog(Window wnd)
        {
            // Reading Handle here creates the native handle if it does not exist yet.
            if (mUseDummyForm)
                return WPFExtensions.HostDialog(wnd, Handle);
            return WPFExtensions.ShowDialog(wnd, mWindow);
        }
        #endregion
        ////----------------------------------------------
        #region --- private methods ---
        private void OnClosed(object sender, EventArgs e)
        {
            // Unhooks first so the closed window keeps no reference back to this wrapper. mId is
            // not cleared, so Id keeps returning its last value.
            mWindow.Closed -= OnClosed;
            mWindow = null;
            mInteropHelper = null;
            mIntPtr = IntPtr.Zero;
        }
        #endregion
        ////----------------------------------------------
        #region --- implemented members ---
        public string Id
        {
            get
            {
                // Example: a handle of 0x1A2B gives the Id hWND.6699, because IntPtr.ToString
                // prints decimal.
                if (string.IsNullOrEmpty(mId))
                    InitHandle();
                return mId;
            }
        }
        public IntPtr Handle
        {
            get
            {
                if (mIntPtr == IntPtr.Zero)
                    InitHandle();
                return mIntPtr;
            }
        }

        public bool InvokeRequired
        {
            get
            {
                // Without a window there is no Dispatcher to marshal to, so every caller counts as
                // being on the right thread.
                if (mWindow == null)
                    return false;
                return !mWindow.Dispatcher.CheckAccess();
            }
        }

        public void Invoke(Action action)
        {
            if (mWindow == null)
            {
                action();
                return;
            }
            mWindow.Dispatcher.Invoke(action);
        }

        public T Invoke<T>(Func<T> action)
        {
            if (mWindow == null)
            {
        return action();
            }
            return mWindow.Dispatcher.Invoke(action);
        }

        public Task InvokeAsync(Action action)
        {
            if (mWindow == null)
            {
        // Without a Dispatcher the work goes to the thread pool, so it is no longer serialised
        // with UI work.
        return Task.Run(action);
            }
            return mWindow.Dispatcher.InvokeAsync(action).Task;
        }

        public Task<T> InvokeAsync<T>(Func<T> action)
        {
            if (mWindow == null)
            {
        return Task.Run(action);
            }
            return mWindow.Dispatcher.InvokeAsync(action).Task;
        }

        #endregion
        ////----------------------------------------------
        #region --- public statics ---
        public static IParentWindow GetParentWindow(System.Windows.Controls.Control ctrl, bool useDummyForm = false)
        {
            if (ctrl == null)
                return null;
            var wnd = Window.GetWindow(ctrl);
            if (wnd != null)
                return new WpfParentWindow(wnd, useDummyForm);
            // The control is not inside a WPF Window, so this checks whether it sits in an
            // HwndSource. If so, the Windows Forms control owning that handle leads to the Form
            // that contains it.
            var src = PresentationSource.FromVisual(ctrl) as HwndSource;
            if (src == null)
                return null;
            var form = System.Windows.Forms.Form.FromChildHandle(src.Handle);
            if (form != null && form.FindForm() is System.Windows.Forms.Form mainForm)
                return new FormsParentWindow(mainForm, useDummyForm);
            return null;
        }
        #endregion
        ////----------------------------------------------
        #region --- private statics ---
        private void InitHandleInternal()
        {
            if (mWindow != null)
            {
                mInteropHelper = new WindowInteropHelper(mWindow);
                // EnsureHandle creates the native window even before the Window is shown, so
                // Handle and Id work before Show.
                mInteropHelper.EnsureHandle();
                mIntPtr = mInteropHelper.Handle;
                mId = "hWND." + mIntPtr.ToString();
            }
        }
        #endregion
    }
    //    --- public class WpfParentWindow --- //
    #endregion
}
