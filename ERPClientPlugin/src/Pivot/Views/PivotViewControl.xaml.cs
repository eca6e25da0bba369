/*
 * Hosts the pivot grid and hands it to whichever PivotViewModelBase is the DataContext, so that
 * model can drive the grid and receive double-click drill-downs.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views;
using DevExpress.XtraPivotGrid.Localization;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views
{
    /// <summary>
    /// Interaction logic for PivotViewControl.xaml
    /// </summary>
    public partial class PivotViewControl : UserControl
    {
        #region Construction

        public PivotViewControl()
        {
            // Installs the custom localizer globally before the XAML-defined grid is created.
            PivotGridLocalizer.Active = new PivotGridLocalizerEx();
            InitializeComponent();
            this.DataContextChanged += ControlDataContextChanged;
        }

        private void ControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches the grid from the old model before attaching it to the new one, so only the
            // current model holds it.
            if (e.OldValue is PivotViewModelBase)
                ((PivotViewModelBase)e.OldValue).PivotGridControl = null;

            if (e.NewValue is PivotViewModelBase)
                ((PivotViewModelBase)e.NewValue).PivotGridControl = this.pivotGrid;
        }
        #endregion

        /// <summary>
        /// Passes the clicked cell's column and row field indices to the model; nothing happens
        /// when the DataContext is not a PivotViewModelBase.
        /// </summary>
        private void pivotGrid_CellDoubleClick(object sender, DevExpress.Xpf.PivotGrid.PivotCellEventArgs e)
        {
            (DataContext as PivotViewModelBase)?.DeepDive(e.ColumnFieldIndex, e.RowFieldIndex);
        }
    }
}
