/*
 * Code-behind for the save-view dialog window; it only builds the content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views
{
    /// <summary>
    /// Interaktionslogik für SavePivotViewDialog.xaml
    /// </summary>
    public partial class SavePivotViewDialog : Window
    {
        public SavePivotViewDialog()
        {
            InitializeComponent();
        }
    }
}
