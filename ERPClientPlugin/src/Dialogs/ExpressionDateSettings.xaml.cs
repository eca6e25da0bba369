/*
 * Code-behind for a user control whose content comes entirely from its XAML.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for ExpressionDateSettings.xaml
    /// </summary>
    public partial class ExpressionDateSettings : UserControl
    {
        public ExpressionDateSettings()
        {
            InitializeComponent();
        }
    }
}
