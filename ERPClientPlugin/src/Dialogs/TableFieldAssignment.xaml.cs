/*
 * Code-behind for a window whose content comes entirely from its XAML; the constructor only loads
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for TableFieldAssignment.xaml
    /// </summary>
    internal partial class TableFieldAssignment : Window
    {
        public TableFieldAssignment()
        {
            InitializeComponent();

        }
    }
}
