/*
 * Presents one tab of an application window as a parent window for dialogs, messages and
 * activation. Nothing about the host window is cached: each member asks WindowManager for the
 * tab-window info matching the model, so results follow the window as it is created, closed or
 * changed. When no window is found, members fall back to false, IntPtr.Zero, Cancel or the base
 * implementation. Marshaling calls go to the WPF application dispatcher.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.HomeView.Models;
using System;
using System.Windows.Forms;

namespace TorroNix
{
    class TabParentWindow : ParentWindowEx, IAppParentWindow, IParentWindowEx
    {
        /// <summary>
        /// Passed to Win32.ShowWindow to bring a minimized host window back before activation.
        /// </summary>
        private const uint SwRestore = 9;

        private readonly AppWindowTabModel model;

        public TabParentWindow(AppWindowTabModel model)
        {
            this.model = model;
        }

        public AppWindowTabModel Model => model;
        private WindowManager.TabWindowInfo GetInfo()
        {
            return WindowManager.Instance.GetTabWindow(Model);
        }

        public override string Type => Model.Type;
        public override bool Visible
        {
            get
            {
                var info = GetInfo();
                // Visible only when the host window is shown and this tab is its selected tab; a
                // hidden tab in a visible window reports false.
                if (!(info?.Window?.IsVisible == true))
                    return false;
                return info.Model.SelectedTab == Model;
            }
        }

        public override bool IsFocussed => GetInfo()?.Window?.IsActive == true;
        /// <summary>
        /// Negating a null bool? stays null, and null == false is false. So this is true only when
        /// a window exists and its CanFocus is true. CanFocus false gives true == false, which is
        /// false.
        /// </summary>
        public override bool CanFocus => !GetInfo()?.Window?.Window?.CanFocus == false;
        public override string Id => Model.Id;
        /// <summary>
        /// Prefers the live window's handle, then the handle of InitialWindow, then IntPtr.Zero.
        /// </summary>
        public override IntPtr Handle => GetInfo()?.Window?.Window?.Handle ?? GetInfo()?.InitialWindow?.Handle ?? IntPtr.Zero;

        public override bool? HostDialog(System.Windows.Window wnd)
        {
            var win = GetInfo()?.Window?.Window;
            if (win != null)
                return win.HostDialog(wnd);
            return base.HostDialog(wnd);
        }

        public override DialogResult HostDialog(Form form)
        {
            var win = GetInfo()?.Window?.Window;
            if (win != null)
                return win.HostDialog(form);
            return base.HostDialog(form);
        }

        /// <summary>
        /// True when called off the thread of the application's dispatcher.
        /// </summary>
        public override bool InvokeRequired => !System.Windows.Application.Current.Dispatcher.CheckAccess();

        public string Title
        {
            get => Model.Title;
            set => Model.Title = value;
        }

        public string IconName
        {
            get => Model.IconName;
            set => Model.IconName = value;
        }

        public override void Activate()
        {
            var info = GetInfo();
            if (info != null)
            {
                // Selects the tab first so the window shows it, restores a minimized window, then
                // activates it.
                info.Model.SelectedTab = Model;
                if (info.Window?.WindowState == System.Windows.WindowState.Minimized && info.Window.Window != null)
                    Win32.ShowWindow(info.Window.Window.Handle, SwRestore);
                info.Window?.ActivateWindow();
            }
        }

        public override void Close()
        {
            CloseInt();
        }

        internal bool CloseInt()
        {
            // A true result from OnClosing stops the close: OnClosed is not raised and false is
            // returned.
            if (OnClosing())
                return false;
            OnClosed();
            return true;
        }

        public override void Invoke(Action action)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(action);
        }

        public override T Invoke<T>(Func<T> action)
        {
            return System.Windows.Application.Current.Dispatcher.Invoke(action);
        }

        public override System.Threading.Tasks.Task InvokeAsync(Action action)
        {
            return System.Windows.Application.Current.Dispatcher.InvokeAsync(action).Task;
        }

        public override System.Threading.Tasks.Task<T> InvokeAsync<T>(Func<T> action)
        {
            return System.Windows.Application.Current.Dispatcher.InvokeAsync(action).Task;
        }

        /// <summary>
        /// Does nothing when no tab-window info exists; otherwise shows the window and calls
        /// Activate so this tab is selected.
        /// </summary>
        public override void Show()
        {
            var win = GetInfo();
            if (win != null)
            {
                win.Window?.Window?.Show();
                Activate();
            }
        }

        public override System.Windows.MessageBoxResult ShowMessage(string message, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage image, System.Windows.MessageBoxResult defaultResult)
        {
            var win = GetInfo()?.Window;
            if (win?.Window != null)
                return win.Window.ShowMessage(message, caption, button, image, defaultResult);
            // Without a host window no message is shown and Cancel is returned.
            return System.Windows.MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Public entry points that forward to the base OnActivated and OnDeactivated.
        /// </summary>
        public void OnActivated()
        {
            base.OnActivated();
        }

        public void OnDeactivated()
        {
            base.OnDeactivated();
        }
    }
}
