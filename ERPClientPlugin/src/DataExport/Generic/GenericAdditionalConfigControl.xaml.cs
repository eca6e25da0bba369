/*
 * Code-behind for the generic export's additional settings control; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Generic
{
    /// <summary>
    /// Interaction logic for GenericAdditionalConfigControl.xaml
    /// </summary>
    public partial class GenericAdditionalConfigControl : UserControl
    {
        public GenericAdditionalConfigControl()
        {
            InitializeComponent();
        }
    }
}
