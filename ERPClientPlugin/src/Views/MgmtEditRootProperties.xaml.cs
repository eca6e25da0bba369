using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for MgmtEditRootProperties.xaml
    /// </summary>
    partial class MgmtEditRootProperties : UserControl
    {
        /// <summary>
        /// View for editing root properties; all logic is in the XAML.
        /// </summary>
        public MgmtEditRootProperties()
        {
            InitializeComponent();
        }
    }
}
