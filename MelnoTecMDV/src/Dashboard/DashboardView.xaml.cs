/*
 * Code-behind for the dashboard grid: layout changes are kept as the global remembered layout, the
 * reset command reverts to the snapshot taken on load, and the items source is bound only after
 * the layout is restored.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Text.RegularExpressions;

using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

using TorroNix.Controls;
using GridControlHighlightHelper = TorroNix.Controls.GridControlHighlightHelper;
using DevExpress.Mvvm.Native;
using Newtonsoft.Json;


namespace TorroNix.Dashboard
{
	public partial class DaschboardView : System.Windows.Controls.UserControl
	{

		public DaschboardView()
		{
			InitializeComponent();
			ResetViewCommand = new DevExpress.Mvvm.DelegateCommand(() =>
			{
				// Reverts to the column snapshot taken in Grid_Loaded; clearing GlobalLayout means
				// SaveState stores nothing afterwards.
				layout.Restore(grid);
				DashboardLayout.GlobalLayout = null;
			});
		}


        #region === Events ===

        private void Grid_LayoutChanged(object sender, GridLayoutChangedEventArgs e)
        {
            // Each layout change replaces the global layout with a fresh snapshot, which SaveState
            // serializes.
            DashboardLayout.GlobalLayout = new DashboardLayout(grid);
        }

        private void Grid_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "")
            {
                // A null value becomes an empty string, which never matches because the pattern
                // requires a leading bracket.
                Match match = versionregex.Match(e.Value?.ToString() ?? string.Empty);
                if (match.Success)
                    e.DisplayText = match.Groups[""].Value + "" + match.Groups[""].Value + "";
            }
        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            GridControlHighlightHelper.ProcessCustomAppearanceEventArgs(grid, e, e.CellSelectionState != SelectionState.None || e.RowSelectionState != SelectionState.None);
        }

        private void SetItemSource()
        {
            // Runs through the dispatcher after Grid_Loaded; binds Items on the DataContext, then
            // the view model refreshes its data.
            grid.SetBinding(DataControlBase.ItemsSourceProperty, new Binding(nameof(DashboardViewModel.Items)));
            (DataContext as DashboardViewModel)?.UpdateDataSource();
        }

        #endregion

    }
}
