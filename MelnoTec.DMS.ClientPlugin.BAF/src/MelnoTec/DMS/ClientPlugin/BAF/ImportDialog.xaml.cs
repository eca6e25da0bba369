/*
 * Code-behind for the import wizard window. It forwards the wizard's Next and Finish events to the
 * ImportDialogModel set as DataContext. Both handlers are async void, so the wizard continues as
 * soon as the model's task first yields and is not held until the page logic completes.
 */
using MelnoTec.DMS.ClientPlugin.BAF.Models;
using DevExpress.Xpf.Core;
using System;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    /// <summary>
    /// Interaktionslogik für ImportDialog.xaml
    /// </summary>
    internal partial class ImportDialog : ThemedWindow
    {
        public ImportDialog()
        {
            InitializeComponent();
        }
        private async void Wizard_Next(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var vm = DataContext as ImportDialogModel;
            await vm?.OnNextPage();
        }
        private async void Wizard_Finish(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var vm = DataContext as ImportDialogModel;
            // The CancelEventArgs is left untouched, so the finish step is never cancelled from
            // here.
            await vm?.OnFinish();
        }
    }
}
