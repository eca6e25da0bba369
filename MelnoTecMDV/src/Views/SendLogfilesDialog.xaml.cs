using System.Windows;

namespace TorroNix.Views
{
    /// <summary>Lets the user mark the log files to send (DataContext: SendLogfilesModel).</summary>
    internal partial class SendLogfilesDialog : Window
    {
        public SendLogfilesDialog()
        {
            InitializeComponent();
        }
    }
}
