/*
 * Builds the tag control from its XAML, then sets its height to NaN so WPF sizes it to its content
 * rather than to a fixed value.
 */
using DevExpress.Xpf.Editors;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views
{
    /// <summary>
    /// Interaction logic for EditExtRefTagControl.xaml
    /// </summary>
    internal partial class EditExtRefTagControl : UserControl, IComponentConnector
    {
        public EditExtRefTagControl()
        {
            this.InitializeComponent();
            this.Height = double.NaN;
        }
    }
}
