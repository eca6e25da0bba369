/*
 * Shows a file dialog for a FileDialogModel. Show binds the model, restores the saved size, and
 * shows the window through the host window or modally. Afterwards it writes the size back and
 * saves the model's UI state; on Loaded the model navigates to its path.
 */
using System.Windows;
using TorroNix.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using DevExpress.Xpf.Core;
using MelnoTec.Common.WPF;

namespace TorroNix.Views
{
    public partial class FileDialog : ThemedWindow
    {
        /// <summary>
        /// Set only by the type-taking constructor; the parameterless constructor leaves it null.
        /// </summary>
        readonly WpfParentWindowEx parentWindow;

        internal WpfParentWindowEx Window => parentWindow;

        public FileDialog()
        {
            this.InitializeComponent();
        }

        public FileDialog(string type) : this()
        {
            this.parentWindow = new WpfParentWindowEx(this, type);
        }
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is FileDialogModel model)
            {
                model.GotoPath();
            }
        }
        internal static bool? Show(IParentWindow pwin, FileDialog dialog, FileDialogModel model)
        {
            dialog.DataContext = model;
            dialog.SetSize(model.DialogSize);
            // With a host window, HostDialog shows the dialog; otherwise ShowDialog does. Either
            // way, the nullable result is returned after the state is saved.
            var res = pwin != null ? pwin.HostDialog(dialog) : dialog.ShowDialog(); ;

            model.DialogSize = dialog.GetSize();
            model.SaveUIState();

            return res;
        }
    }

}
