/*
 * Code-behind for a configuration view whose property grid opens with every node expanded.
 */
using DevExpress.Xpf.PropertyGrid;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views
{
    /// <summary>
    /// Interaktionslogik für PivotViewConfiguration.xaml
    /// </summary>
    public partial class PivotViewConfiguration : UserControl
    {
        public PivotViewConfiguration()
        {
            InitializeComponent();
        }

        private void PropertyGrid_CustomExpand(object sender, CustomExpandEventArgs e)
        {
            // Expands only while the tree is first built, so nodes the user collapses stay
            // collapsed.
            if (e.IsInitializing)
                e.IsExpanded = true;
        }
    }
}
