/*
 * A GridControl subclass that uses DateAltColumnFilterInfo for the filters of DateTime and
 * nullable DateTime columns, and clears the header template of generated filter columns. It raises
 * RowChanged after either row update path completes.
 */
using System;
using System.Windows;
using MelnoTec.Common;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    class GridControlEx : GridControl
    {
		/// <summary>
		/// Carries the row handle that was just updated.
		/// </summary>
		public event EventHandler<EventArgs<int>> RowChanged;
        protected override ColumnFilterInfoBase CreateDateColumnFilterInfo(ColumnBase column)
        {
            // Both DateTime and nullable DateTime columns get the alternate filter info; all other
            // types use the base behaviour.
            if (column.FieldType == typeof(DateTime) || column.FieldType == typeof(DateTime?))
            {
                return new DateAltColumnFilterInfo(column);
            }
            else
            {
                return base.CreateDateColumnFilterInfo(column);
            }
        }

        protected override FilterColumn GetFilterColumnFromGridColumn(ColumnBase column, bool getUniqueColumnValues = true, bool useFilterClauseHelper = true, bool ignoreColumnFilterMode = false)
        {
            var filterColumn = base.GetFilterColumnFromGridColumn(column, getUniqueColumnValues, useFilterClauseHelper, ignoreColumnFilterMode);
            if (filterColumn != null)
                filterColumn.HeaderTemplate = null;
            return filterColumn;
        }

		protected override void UpdateRowCore(int controllerRowHandle)
		{
			base.UpdateRowCore(controllerRowHandle);

			// Raised after the base update, so handlers see the updated row.
			RowChanged?.Invoke(this, new EventArgs<int>(controllerRowHandle));
		}

		protected override void DoUpdateRow(int rowHandle)
		{
			base.DoUpdateRow(rowHandle);

			// This path uses the view row handle, while UpdateRowCore passes a controller row
			// handle.
			RowChanged?.Invoke(this, new EventArgs<int>(rowHandle));
		}
	}
}
