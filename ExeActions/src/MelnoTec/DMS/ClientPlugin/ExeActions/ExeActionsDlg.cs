/*
 * Runs one ExeAction through a ProcessRunner that serves as the dialog's data context, and shows
 * its output, scrolling to the end on each change. Finishing the run sets DialogResult to true,
 * which closes the dialog. Closing while the cancel command can still execute asks whether to
 * abort all running actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Message = MelnoTec.Common.WPF.Message;

namespace MelnoTec.DMS.ClientPlugin.ExeActions
{
    /// <summary>
    /// Dieser Dialog zeigt die Rückgabe der Operation an
    ///  </summary>
    public partial class ExeActionsDlg
    {
        private ProcessRunner _viewModel;

        #region constructors and destructors

        public ExeActionsDlg(ExeAction action)
        {
            _viewModel = new ProcessRunner(action, Dispatcher);
            // When the runner reports it has finished, setting DialogResult closes a modally shown
            // dialog with a true result.
            _viewModel.AddFinishedHandler( delegate { DialogResult = true; } );
            DataContext = _viewModel;
            InitializeComponent();
        }

        #endregion constructors and destructors

        #region event handlers

        /// <summary>
        /// Scrolls the output down to the bottom whenever its text changes
        /// </summary>
        private void OutputChanged( object sender, TextChangedEventArgs e ) { outputTextBox.ScrollToEnd(); }

        private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            try
            {
                if (_viewModel.CancelCommand.CanExecute( null ) == true)
                {
                    // Yes cancels the running actions and lets the window close; any other answer
                    // sets e.Cancel, so the window stays open and the actions keep running.
                    if (Message.Question( this, Common.tr._( "Durch das Schließen des Dialogs werden auch alle anderen noch laufenden Aktionen abgebrochen. Wollen Sie alle laufenden Aktionen abbrechen?" ), Common.tr._( "Schließung der Commitdialoges" ) ) == MessageBoxResult.Yes)
                        _viewModel.CancelCommand.Execute( null );
                    else
                        e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and the close goes ahead unless e.Cancel was
                // already set.
                Common.Logging.WriteException( ex );
            }
        }

        #endregion event handlers
    }
}
