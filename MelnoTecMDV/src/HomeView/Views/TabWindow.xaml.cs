using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.Common;
using Newtonsoft.Json;
using TorroNix.HomeView.Models;

namespace TorroNix.HomeView.Views
{
    /// <summary>
    /// A top level window holding tabs (the home view, DMS and plug-in windows). Its place and size are
    /// kept in the settings (TabWindowState).
    /// </summary>
    internal partial class TabWindow : Window
    {
        private bool m_closed;

        public TabWindow()
        {
            InitializeComponent();
            Window = new WpfParentWindowEx(this, "TabWindow");
            // Only the selected tab's app window hears about activation; other tab kinds are
            // skipped.
            Activated += (s, e) => ((SelectedTabModel as AppWindowTabModel)?.TabParentWindow)?.OnActivated();
            Deactivated += (s, e) => ((SelectedTabModel as AppWindowTabModel)?.TabParentWindow)?.OnDeactivated();
            // The handler follows the model, so a replaced model no longer raises LastTabClosed
            // here.
            DataContextChanged += (s, e) =>
            {
                if (e.OldValue is TabWindowModel oldModel)
                    oldModel.Tabs.CollectionChanged -= Tabs_CollectionChanged;
                if (e.NewValue is TabWindowModel newModel)
                    newModel.Tabs.CollectionChanged += Tabs_CollectionChanged;
            };
        }

        /// <summary>The window as parent window (dialogs, messages, handle).</summary>
        public WpfParentWindowEx Window { get; }

        /// <summary>The last tab was closed.</summary>
        public event EventHandler LastTabClosed;

        private ITabModel SelectedTabModel => (DataContext as TabWindowModel)?.SelectedTab;

        private void Tabs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Raised on every change that leaves the list empty, including a reset.
            if (DataContext is TabWindowModel model && model.Tabs.Count == 0)
                LastTabClosed?.Invoke(this, EventArgs.Empty);
        }

        private void CloseTab_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the tab; only app window tabs close this way.
            if ((sender as FrameworkElement)?.DataContext is AppWindowTabModel tab)
                tab.Close();
        }

        public void ActivateWindow()
        {
            if (!IsVisible)
                Show();
            Activate();
        }

        /// <summary>Closes the window unless it is refused; true when it closed.</summary>
        public Task<bool> CloseTabWindow() => Dispatcher.InvokeAsync(() =>
        {
            if (!m_closed)
                Close();
            return m_closed;
        }).Task;

        /// <summary>Places the window as it was left (a state off all screens is ignored).</summary>
        public void RestoreState(bool show)
        {
            try
            {
                var json = Properties.Settings.Default.TabWindowState;
                var state = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<WindowSaveState>(json);
                // A non-positive size, or a rectangle not touching the virtual screen (all
                // monitors together), keeps the default placement. For example, Left 5000 is
                // ignored when the screens span 3840 pixels from 0.
                if (state != null && state.WindowWidth > 0 && state.WindowHeight > 0
                    && new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight)
                        .IntersectsWith(new Rect(state.WindowLeft, state.WindowTop, state.WindowWidth, state.WindowHeight)))
                {
                    Left = state.WindowLeft;
                    Top = state.WindowTop;
                    Width = state.WindowWidth;
                    Height = state.WindowHeight;
                    // Maximizing is restored only when the window is shown; otherwise only the
                    // normal bounds are set.
                    if (state.WindowMaximized && show)
                        WindowState = WindowState.Maximized;
                }
            }
            catch (Exception ex)
            {
                // Unreadable JSON is logged and ignored, so start-up goes on with default
                // placement.
                Logging.WriteException(ex);
            }
        }

        private void SaveState()
        {
            // Maximized or minimized, Left/Top/Width/Height describe that state, so RestoreBounds
            // gives the normal rectangle.
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            Properties.Settings.Default.TabWindowState = JsonConvert.SerializeObject(new WindowSaveState
            {
                WindowLeft = (int)bounds.Left,
                WindowTop = (int)bounds.Top,
                WindowWidth = (int)bounds.Width,
                WindowHeight = (int)bounds.Height,
                WindowMaximized = WindowState == WindowState.Maximized,
            });
            Properties.Settings.Default.Save();
        }

        /// <summary>The app windows in the tabs are asked first; one that refuses keeps the window open.</summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing handlers run first; if one cancelled, the tabs are not asked.
            base.OnClosing(e);
            if (e.Cancel || !(DataContext is TabWindowModel model))
                return;
            // A copy is iterated so Tabs can change while tabs close.
            foreach (var tab in model.Tabs.OfType<AppWindowTabModel>().ToArray())
            {
                // The first refusal stops the loop; tabs asked before it have already agreed.
                if (!tab.TabParentWindow.CloseInt())
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Saved only when the close goes ahead.
            SaveState();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Close() returns after this, so CloseTabWindow reads the flag right after calling it.
            m_closed = true;
            base.OnClosed(e);
        }
    }
}
