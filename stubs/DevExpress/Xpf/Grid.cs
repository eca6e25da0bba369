// Stand-in for DevExpress (DevExpress.Xpf.Grid): grid and tree list controls, views, columns, rows and their
// event arguments as plain WPF elements and data objects; nothing of their own is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpf.Grid
{
    public abstract class DataControlBase : Control
    {
    }

    public abstract class GridDataControlBase : DataControlBase
    {
    }

    public class GridControl : GridDataControlBase
    {
    }

    public class TreeListControl : GridDataControlBase
    {
    }

    public abstract class DataViewBase : Control
    {
    }

    public abstract class GridDataViewBase : DataViewBase
    {
    }

    public abstract class GridViewBase : GridDataViewBase
    {
    }

    public class TableView : GridViewBase
    {
    }

    public class CardView : GridViewBase
    {
    }

    public class TreeListView : DataViewBase
    {
    }

    public abstract class BaseColumn : FrameworkContentElement
    {
    }

    public abstract class ColumnBase : BaseColumn
    {
    }

    public class GridColumn : ColumnBase
    {
    }

    public class TreeListColumn : ColumnBase
    {
    }

    [TypeConverter(typeof(GridColumnWidthConverter))]
    public struct GridColumnWidth
    {
    }

    public class GridColumnWidthConverter : TypeConverter
    {
    }

    public enum FixedStyle { None, Left, Right }
    public enum ColumnFilterMode { Value, DisplayText }
    public enum FilterPopupMode { Default, List, CheckedList, Custom, Date, DateAlt, DateSmart, DateCompact, Excel, ExcelSmart }

    public class RowData : DependencyObject
    {
    }

    public class GridCellData : DependencyObject
    {
    }

    public class EditGridCellData : GridCellData
    {
    }

    public class TreeListNode
    {
    }

    public class TreeListNodeIterator
    {
    }

    public interface IChildNodesSelector
    {
        IEnumerable SelectChildren(object item);
    }

    public abstract class SummaryItemBase : DependencyObject
    {
    }

    public class GridSummaryItem : SummaryItemBase
    {
    }

    public class TableViewHitInfo
    {
    }

    public class GridCellMenuInfo
    {
    }
}

namespace DevExpress.Xpf.Grid.Native
{
    public class DataViewBehavior
    {
    }
}
