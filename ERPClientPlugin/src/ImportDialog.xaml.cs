/*
 * Code-behind for the themed import wizard window, passing its Next and Finish events to the
 * ImportDialogModel set as its DataContext.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Xpf.Core;
using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal partial class ImportDialog : ThemedWindow
	{
		public ImportDialog()
		{
			InitializeComponent();
		}

		private async void Wizard_Next(object sender, CancelEventArgs e)
		{
			// The event arguments are not touched, so the handler never cancels the page change.
			await (DataContext as ImportDialogModel)?.OnNextPage();
		}

		private async void Wizard_Finish(object sender, CancelEventArgs e)
		{
			await (DataContext as ImportDialogModel)?.OnFinish();
		}
	}
}
