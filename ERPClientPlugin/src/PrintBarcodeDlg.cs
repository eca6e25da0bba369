using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaction logic for PrintBarcodeDlg.xaml
    /// </summary>
    internal partial class PrintBarcodeDlg : Window
    {
        /// <summary>
        /// Code-behind for the barcode printing window; it only loads the markup.
        /// </summary>
        public PrintBarcodeDlg()
        {
            InitializeComponent();
        }
    }
}
