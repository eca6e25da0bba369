/*
 * Adapts a plugin-supplied IParentWindowEx to ParentWindowEx and keeps working after that window
 * closes or when none is given. The constructor copies Id and Type and subscribes to the parent's
 * lifecycle events, relaying them to the base class's On methods. The Closed handler unsubscribes,
 * notifies the base class and drops the reference. From then on, members fall back: actions run
 * inline or through Task.Run, dialogs and messages return None, null or the default result, Handle
 * is zero, and the state flags are false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;

using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
    class ExtParentWindowEx : ParentWindowEx
    {
        private IParentWindowEx parentWindow;
        /// <summary>
        /// Cached at construction so that Id and Type still answer after the parent is closed and
        /// released.
        /// </summary>
        private string
            parentId,
            parentType;

        public ExtParentWindowEx(IParentWindowEx parent) : base()
        {
            parentWindow = parent;
            // With a null parent nothing is subscribed, and every member uses its fallback from
            // the start.
            if (parentWindow != null)
            {
                parentId = parentWindow.Id;
                parentType = parentWindow.Type;
                parentWindow.Closing += new CancelEventHandler(parentWindow_Closing);
                parentWindow.Closed += new EventHandler(parentWindow_Closed);
                parentWindow.Activated += new EventHandler(parentWindow_Activated);
                parentWindow.Deactivated += new EventHandler(parentWindow_Deactivated);
            }
        }

        public IParentWindowEx Parent { get { return parentWindow; } }

        public override DialogResult HostDialog(Form form)
        {
            return parentWindow?.HostDialog(form) ?? DialogResult.None;
        }

        public override MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            if (InvokeRequired)
                return Invoke(() => ShowMessage(message, caption, button, image, defaultResult));
            return parentWindow?.ShowMessage(message, caption, button, image, defaultResult) ?? defaultResult;
        }

        public override Nullable<bool> HostDialog(Window wnd)
        {
            return parentWindow?.HostDialog(wnd);
        }

        private void parentWindow_Activated(object sender, EventArgs e)
        {
            base.OnActivated();
        }

        private void parentWindow_Deactivated(object sender, EventArgs e)
        {
            base.OnDeactivated();
        }

        void parentWindow_Closed(object sender, EventArgs e)
        {
            // New delegates for the same method and target compare equal, so these removals detach
            // the handlers added in the constructor.
            parentWindow.Closing -= new CancelEventHandler(parentWindow_Closing);
            parentWindow.Closed -= new EventHandler(parentWindow_Closed);
            parentWindow.Activated -= new EventHandler(parentWindow_Activated);
            parentWindow.Deactivated -= new EventHandler(parentWindow_Deactivated);
            // The base class is notified while parentWindow is still set, so code reacting to
            // OnClosed still reaches the parent.
            base.OnClosed();
            parentWindow = null;
        }

        void parentWindow_Closing(object sender, CancelEventArgs e)
        {
            // The OR keeps a cancel already set by another handler, and a true result from
            // base.OnClosing adds one.
            e.Cancel |= base.OnClosing();
        }

        #region ParentWindow

        public override string Id
        {
            get
            {
                return parentId;
            }
        }
        public override string Type
        {
            get
            {
                return parentType;
            }
        }

        public override IntPtr Handle
        {
            get
            {
                // The handle is read through the parent's IWin32Window view; it is IntPtr.Zero
                // once the parent is gone.
                IWin32Window win32win = parentWindow;
                if (win32win == null)
                    return IntPtr.Zero;
                return win32win.Handle;
            }
        }

        public override bool InvokeRequired
        {
            get
            {
                // Comparing with true maps a missing parent (null) to false, so callers run their
                // work directly.
                return parentWindow?.InvokeRequired == true;
            }
        }

        public override void Invoke(Action action)
        {
            if (parentWindow == null)
                action();
            else
                parentWindow.Invoke(action);
        }

        public override T Invoke<T>(Func<T> action)
        {
            if (parentWindow == null)
                return action();
            else
                return parentWindow.Invoke(action);
        }

        public override System.Threading.Tasks.Task InvokeAsync(Action action)
        {
            // Without a parent there is no window thread to marshal to, so the action runs on the
            // thread pool.
            if (parentWindow == null)
                return System.Threading.Tasks.Task.Run(action);
            else
                return parentWindow.InvokeAsync(action);
        }

        public override System.Threading.Tasks.Task<T> InvokeAsync<T>(Func<T> action)
        {
            if (parentWindow == null)
                return System.Threading.Tasks.Task.Run(action);
            else
                return parentWindow.InvokeAsync(action);
        }

        public override bool CanFocus => parentWindow?.CanFocus ?? false;
        public override bool Visible => parentWindow?.Visible ?? false;
        public override bool IsFocussed => parentWindow?.IsFocussed ?? false;

        public override void Show()
        {
            parentWindow?.Show();
        }

        public override void Close()
        {
            parentWindow?.Close();
        }

        public override void Activate()
        {
            // Goes through Invoke so that activation runs on the parent's thread. The null check
            // inside the lambda also covers a parent that closes in between.
            Invoke(() =>
            {
                parentWindow?.Activate();
            });
        }

        #endregion ParentWindow
    }
}
