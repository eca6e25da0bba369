using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using TorroNix.PropertiesManagement.Models;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using MelnoTec.Common.WPF;

namespace TorroNix.PropertiesManagement.Views
{
	public partial class PropertiesDialog : ThemedWindow
	{
        /// <summary>
        /// Initializes the <see cref="PropertiesDialog"/> instance.
        /// </summary>
        public PropertiesDialog()
		{
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="pwin">Where to show the dialog.</param>
        /// <param name="dialog">The dialog itself.</param>
        /// <param name="model">The model.</param>
        /// <returns>The outcome of the dialog.</returns>
        internal static bool? Show(IParentWindow pwin, PropertiesDialog dialog, EditPropertiesModel model)
		{
            // Reuses the size from the last time the dialog closed; the first time it opens at 500
            // by 675.
            var dims = EditPropertiesModel.LastDialogSize ?? new Size(500, 675);
            dialog.SetSize(dims);
            // The model must be set before hosting so bindings resolve while the dialog is shown.
            dialog.DataContext = model;
            // Blocks until the dialog closes and returns its outcome; null means no decision.
            var result = pwin.HostDialog(dialog);
            // The size is saved whatever the outcome, so the next dialog opens at the size the
            // user left.
            EditPropertiesModel.LastDialogSize = dialog.GetSize();
            return result;
		}
	}
}
