/*
 * Code-behind for the additional-config view of the DATEV online export; it only loads the
 * XAML-defined components.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnlineExport
{
    /// <summary>
    /// Interaction logic for DatevOnlineAdditionalConfigControl.xaml
    /// </summary>
    public partial class DatevOnlineAdditionalConfigControl
    {
        public DatevOnlineAdditionalConfigControl()
        {
            InitializeComponent();
        }
    }
}
