using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.HomeView.Models
{
    /// <summary>
    /// A tab showing an app window (the DMS window or a plug-in's window, IAppWindow.Control); the window
    /// talks to its tab through TabParentWindow (title, icon, activation, closing).
    /// </summary>
    internal class AppWindowTabModel : ViewModelBase, ITabModel
    {
        public AppWindowTabModel()
        {
            TabParentWindow = new TabParentWindow(this);
        }

        public TabParentWindow TabParentWindow { get; }

        public IAppWindow Window
        {
            get => GetValue<IAppWindow>();
            set => SetValue(value, () => RaisePropertiesChanged(nameof(Id), nameof(Type), nameof(Control)));
        }

        public System.Windows.UIElement Control => Window?.Control;

        public string Id => Window?.Id;

        public string Type => Window?.Type;

        public string Title { get => GetValue<string>(); set => SetValue(value); }

        public string IconName { get => GetValue<string>(); set => SetValue(value); }

        /// <summary>The tab closes with its window: the app window is asked to close (it may not refuse any more).</summary>
        public void OnWindowManagerClosing() => TabParentWindow.CloseInt();

        /// <summary>The tab's close button: closes the app window unless it refuses.</summary>
        public void Close() => TabParentWindow.CloseInt();
    }

    /// <summary>The tab showing the home view (start page and connections).</summary>
    internal class HomeViewTabModel : ViewModelBase, ITabModel
    {
        public HomeViewModel Model { get; set; }

        public string Id => Model?.Id;

        public string Type => "HomeView";

        public string Title => tr._("Home");

        public string IconName => "DevAV/Home_16x16.png";

        public void OnWindowManagerClosing() => Model?.Close();
    }
}
