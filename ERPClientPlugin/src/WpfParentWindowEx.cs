/*
 * Extends the WPF parent wrapper with window lifetime. It reports visibility, focus and whether
 * the window may close, and relays the window's Closing and Closed events as its own. It keeps its
 * own window reference, separate from the base class, and clears it in its Closed handler after
 * raising Closed. After that, the state members report false, and Close, Show and Activate no
 * longer reach the window. Show and Activate go through the base Invoke, so they run on the
 * window's thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.ComponentModel;

using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Scheduling.Visual;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    ////--------------------------------------------------------------------------
    #region --- public class WpfParentWindowEx ---
    ////--------------------------------------------------------------------------
    internal class WpfParentWindowEx : WpfParentWindow, IParentWindowEx
    {
        ////----------------------------------------------
        private Window mWindow;
        private string mType;
        ////----------------------------------------------
        public event EventHandler Closed;
        public event CancelEventHandler Closing;
        public event EventHandler Activated;
        public event EventHandler Deactivated;
        ////----------------------------------------------
        #region --- public constructor ---
        public WpfParentWindowEx(Window window, string type, bool useDummyForm = false) : base(window, useDummyForm)
        {
            mWindow = window;
            mType = type;
            if (mWindow != null)
            {
                mWindow.Closing += OnClosing;
                mWindow.Closed += OnClosed;
            }
        }
        #endregion
        ////----------------------------------------------
        #region --- public methods ---
        public bool CanClose()
        {
            if (mWindow == null)
                return true;
            var ret = false;
            // Owned windows of these three types are ignored, and any other owned window, such as
            // an open dialog, blocks closing. Off the window's thread the same query runs through
            // Dispatcher.Invoke, and its result comes back through ret.
            if (mWindow.Dispatcher.CheckAccess())
                return !mWindow.OwnedWindows.Cast<Window>().Where(a => !(a is EmbeddedDialog) && !(a is AppointmentWindow) && !(a is WindowContentHolder)).Any();
            mWindow.Dispatcher.Invoke(() =>
            {
                ret = !mWindow.OwnedWindows.Cast<Window>()
                    .Where(a => !(a is EmbeddedDialog) && !(a is AppointmentWindow) && !(a is WindowContentHolder))
                    .Any();
            });
            return ret;
        }
        #endregion
        ////----------------------------------------------
        #region --- private methods ---
        private void OnClosed(object sender, EventArgs e)
        {
            mWindow.Closing -= OnClosing;
            mWindow.Closed -= OnClosed;
            // Subscribers see Closed while the window reference is still set; it is cleared only
            // afterwards.
            Closed?.Invoke(this, EventArgs.Empty);
            mWindow = null;
        }
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // The same CancelEventArgs instance is passed on, so a subscriber that sets Cancel
            // stops the window from closing.
            Closing?.Invoke(this, e);
        }
        #endregion
        ////----------------------------------------------
        #region --- implemented members ---
        public bool CanFocus
        {
            get
            {
                // Example: with no window, !null ?? false is false, so this check passes and the
                // next line returns false.
                if (!mWindow?.IsVisible ?? false)
                    return false;
                return mWindow?.IsEnabled ?? false;
            }
        }
        public bool Visible
        {
            get => mWindow?.IsVisible ?? false;
        }
        public bool IsFocussed
        {
            get => mWindow?.IsActive ?? false;
        }
        public string Type { get => mType; }
        public void Close()
        {
            mWindow?.Close();
        }
        public void Activate()
        {
            // Activated is raised after this call returns, whether or not the window accepted
            // activation.
            Invoke<bool?>(() => mWindow?.Activate());
            Activated?.Invoke(this, EventArgs.Empty);
        }
        public void Show()
        {
            Invoke(() => mWindow?.Show());
        }

        public FrameworkElement Control { get => mWindow; }
        #endregion
    }
    //    --- public class WpfParentWindowEx --- //
    #endregion
}
