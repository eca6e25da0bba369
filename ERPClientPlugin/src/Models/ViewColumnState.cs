/*
 * Holds the bindable display state of one grid column: width, sort order, position, grouping,
 * visibility and memo display. Each of these raises change notifications through ViewModelBase.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	using MelnoTec.Common.WPF.Toolbar;
	using DevExpress.Mvvm;
	using DevExpress.Xpf.Grid;

	internal class ViewColumnState
		: ViewModelBase
	{
		public ViewColumnState()
		{
			// Starts at -1 instead of the int default of 0; -1 is the DevExpress value for a
			// column that is not grouped.
			this.GroupIndex = -1;
		}

		public GridColumnWidth Width
		{
			get => GetValue<GridColumnWidth>();
			set => SetValue(value);
		}

		public DevExpress.Data.ColumnSortOrder SortOrder
		{
			get => GetValue<DevExpress.Data.ColumnSortOrder>();
			set => SetValue(value);
		}

		public int VisibleIndex
		{
			get => GetValue<int>();
			set => SetValue(value);
		}

		public int GroupIndex
		{
			get => GetValue<int>();
			set => SetValue(value);
		}

		public bool Hidden
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		public bool ShowMemo
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}
	}
}
