// Stand-in for DevExpress (DevExpress.Xpf.Grid): grid and tree list controls, views, columns, rows, summaries,
// conditional formats and their event arguments as plain WPF elements and data objects; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors.Filtering;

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

    public struct GridColumnWidth
    {
    }

    public enum GridColumnUnitType { Pixel, Star, Auto }

    public enum FixedStyle { None, Left, Right }

    public enum ColumnFilterMode { Value, DisplayText }

    public enum FilterPopupMode { Default, List, CheckedList, Custom, Date, DateAlt, DateSmart, DateCompact, Excel, ExcelSmart }

    public enum ShowFilterPanelMode { Default, ShowAlways, Never }

    public enum ShowSearchPanelMode { Default, Always, Never }

    public enum GridMenuType { Column, TotalSummary, GroupPanel, RowCell, GroupSummary, FixedTotalSummary }

    public enum DropTargetType { None, InsertRowsBefore, InsertRowsAfter, InsertRowsIntoNode, InsertRowsIntoGroup, DataArea }

    public enum SelectionState { None, Selected, Focused, FocusedAndSelected, Highlighted }

    public enum DefaultColumnChooserState { Default }

    public enum EditFormShowMode { None, Dialog, Inline, InlineHideRow }

    public enum GridControlRuntimeStringId { GroupFooterSummary, GroupSummary, TotalSummary }

    public enum GridControlStringId { MenuColSortByCustomOrderUp, MenuColSortByCustomOrderDown }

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

    public class TreeListNodeCollection : Collection<TreeListNode>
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

    public class GridSummaryItemCollection : ObservableCollection<GridSummaryItem>
    {
    }

    public class GridSummaryData
    {
    }

    public class GridTotalSummaryData : GridSummaryData
    {
    }

    public class TableViewHitInfo
    {
    }

    public class GridCellMenuInfo
    {
    }

    public class GridMenuInfo
    {
    }

    public class DataViewBehavior
    {
    }

    public class GridTableViewBehavior : DataViewBehavior
    {
    }

    public class GridRuntimeStringCollection : Collection<RuntimeStringIdInfo>
    {
    }

    public class RuntimeStringIdInfo
    {
    }

    public class LightweightCellEditor : ContentControl
    {
    }

    public class RowControl : ContentControl
    {
    }

    public class TreeListDataController
    {
    }

    public class InlineCollectionInfo
    {
    }

    public interface ITableView
    {
    }

    public interface IEditFormOwner
    {
    }

    public class EditFormOwner
    {
    }

    public class EditFormColumnSource
    {
    }

    public class FilterColumn
    {
    }

    public class GridFilterColumn : FilterColumn
    {
    }

    public class InverseBooleanConverter
    {
    }

    public abstract class FormatConditionBase : DependencyObject
    {
    }

    public abstract class ExpressionConditionBase : FormatConditionBase
    {
    }

    public class FormatCondition : ExpressionConditionBase
    {
    }

    public abstract class IndicatorFormatConditionBase : FormatConditionBase
    {
    }

    public class ColorScaleFormatCondition : IndicatorFormatConditionBase
    {
    }

    public class DataBarFormatCondition : IndicatorFormatConditionBase
    {
    }

    public class IconSetFormatCondition : IndicatorFormatConditionBase
    {
    }

    public class TopBottomRuleFormatCondition : ExpressionConditionBase
    {
    }

    public class UniqueDuplicateRuleFormatCondition : FormatConditionBase
    {
    }

    public enum FormatConditionType { Expression }

    public enum ConditionRule { None, Equal, NotEqual, Between, NotBetween, Less, Greater, GreaterOrEqual, LessOrEqual, Expression }

    public enum TopBottomRule { TopItems, TopPercent, BottomItems, BottomPercent, AboveAverage, BelowAverage }

    public enum UniqueDuplicateRule { Unique, Duplicate }

    public class GridMenuEventArgs : RoutedEventArgs
    {
    }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public class RowDoubleClickEventArgs : RoutedEventArgs
    {
    }

    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);

    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);

    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);

    public class ItemsSourceChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void ItemsSourceChangedEventHandler(object sender, ItemsSourceChangedEventArgs e);

    public class CustomColumnSortEventArgs : EventArgs
    {
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    public class TreeListCustomColumnSortEventArgs : EventArgs
    {
    }

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

    public class GridColumnDataEventArgs : EventArgs
    {
    }

    public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);

    public class CustomCellAppearanceEventArgs : RoutedEventArgs
    {
    }

    public class CustomRowAppearanceEventArgs : RoutedEventArgs
    {
    }

    public class FilterPopupEventArgs : RoutedEventArgs
    {
    }

    public class SearchStringToFilterCriteriaEventArgs : EventArgs
    {
    }

    public class SubstituteFilterEventArgs : EventArgs
    {
    }

    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class GridLayoutChangedEventArgs : EventArgs
    {
    }

    public class TreeListNodeEventArgs : RoutedEventArgs
    {
    }

    public class TreeListNodeChangedEventArgs : TreeListNodeEventArgs
    {
    }

    public enum NodeChangeType { Add, Remove, Expand, Collapse, CheckBox, Content, IsCheckBoxEnabled, Image, ExpandButtonVisibility }

    public class TreeListShowingEditorEventArgs : DevExpress.Xpf.Core.CancelRoutedEventArgs
    {
    }

    public class CanceledEventArgs : RoutedEventArgs
    {
    }

    public class TreeListDragOverEventArgs : EventArgs
    {
    }

    public class TreeListDropEventArgs : EventArgs
    {
    }

    public class TreeListStartDragEventArgs : EventArgs
    {
    }

    public class EditFormRowData
    {
    }

    public class ViewProperties
    {
    }
}

namespace DevExpress.Xpf.Grid.DragDrop
{
    public class GridDragOverEventArgs : EventArgs
    {
    }

    public class GridDroppedEventArgs : EventArgs
    {
    }

    public class GridStartDragEventArgs : EventArgs
    {
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Grid.Native
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Grid.EditForm
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Grid.Hierarchy
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Grid.Themes
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Grid.LookUp
{
    public class LookUpEdit : DevExpress.Xpf.Editors.LookUpEditBase
    {
    }

    public class LookUpEditSettings : DevExpress.Xpf.Editors.Settings.LookUpEditSettingsBase
    {
    }
}
