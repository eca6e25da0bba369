/*
 * Code-behind for the pivot view window; the constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for PivotMgmtViewWindow.xaml
    /// </summary>
    public partial class PivotMgmtViewWindow : Window
    {
        public PivotMgmtViewWindow()
        {
            InitializeComponent();
        }
    }
}
