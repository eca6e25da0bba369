using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using TorroNix.Models;

namespace TorroNix.Views
{
    /// <summary>The new-version dialog; the window's events go to its NewVersionModel.</summary>
    internal partial class NewVersionDialog : ThemedWindow
    {
        public NewVersionDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With no NewVersionModel as DataContext, every handler below does nothing.
        /// </summary>
        private NewVersionModel Model => DataContext as NewVersionModel;

        private void Window_Loaded(object sender, RoutedEventArgs e) => Model?.OnWindowLoaded();
        private void Window_Closing(object sender, CancelEventArgs e) => Model?.OnWindowClosing();
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) => Model?.OnWindowSizeChanged();
        /// <summary>
        /// The version is checked on every text change.
        /// </summary>
        private void Version_TextChanged(object sender, TextChangedEventArgs e) => Model?.ValidateDisplayedVersion();
    }
}
