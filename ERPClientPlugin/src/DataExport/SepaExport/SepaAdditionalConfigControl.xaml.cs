/*
 * Code-behind for the SEPA extra-settings view; the constructor only loads its XAML components.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport {
    public partial class SepaAdditionalConfigControl : UserControl {
        public SepaAdditionalConfigControl() {
            this.InitializeComponent();
        }
    }
}
