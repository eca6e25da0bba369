using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaction logic for ExportDialog.xaml
    /// </summary>
    partial class ExportDialog : Window
    {
        /// <summary>
        /// The XAML names this window "dlg" and declares no content.
        /// </summary>
        public ExportDialog()
        {
            InitializeComponent();
        }
    }

}
