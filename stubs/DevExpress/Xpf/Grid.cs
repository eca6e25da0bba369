// Stand-in for DevExpress (DevExpress.Xpf.Grid): grid and tree list controls, views, columns, rows, summaries,
// conditional formats and their event arguments as plain WPF elements and data objects; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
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
    public enum WaitIndicatorType { None, Panel, Row }

    public class GridControlLocalizer
    {
    }

    public static class GridColumnTypeHelper
    {
    }

    public class CustomComboBoxItem
    {
    }

    public enum TableViewHitTest { None, Row, RowCell, ColumnHeader, ColumnHeaderPanel, GroupRow, DataArea }

    public class RowFilterEventArgs : EventArgs
    {
    }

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
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(ColumnBase));
        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ColumnBase));
        public object Header { get => (object)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public static readonly DependencyProperty HeaderCaptionProperty = DependencyProperty.Register("HeaderCaption", typeof(string), typeof(ColumnBase));
        public string HeaderCaption { get => (string)GetValue(HeaderCaptionProperty); set => SetValue(HeaderCaptionProperty, value); }
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(ColumnBase));
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public static readonly DependencyProperty HeaderTemplateSelectorProperty = DependencyProperty.Register("HeaderTemplateSelector", typeof(DataTemplateSelector), typeof(ColumnBase));
        public DataTemplateSelector HeaderTemplateSelector { get => (DataTemplateSelector)GetValue(HeaderTemplateSelectorProperty); set => SetValue(HeaderTemplateSelectorProperty, value); }
        public static readonly DependencyProperty EditSettingsProperty = DependencyProperty.Register("EditSettings", typeof(BaseEditSettings), typeof(ColumnBase));
        public BaseEditSettings EditSettings { get => (BaseEditSettings)GetValue(EditSettingsProperty); set => SetValue(EditSettingsProperty, value); }
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(ColumnBase));
        public DataTemplate CellTemplate { get => (DataTemplate)GetValue(CellTemplateProperty); set => SetValue(CellTemplateProperty, value); }
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(ColumnBase), new PropertyMetadata(true));
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public static readonly DependencyProperty VisibleIndexProperty = DependencyProperty.Register("VisibleIndex", typeof(int), typeof(ColumnBase));
        public int VisibleIndex { get => (int)GetValue(VisibleIndexProperty); set => SetValue(VisibleIndexProperty, value); }
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register("AllowEditing", typeof(bool), typeof(ColumnBase), new PropertyMetadata(true));
        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register("ReadOnly", typeof(bool), typeof(ColumnBase));
        public bool ReadOnly { get => (bool)GetValue(ReadOnlyProperty); set => SetValue(ReadOnlyProperty, value); }
        public static readonly DependencyProperty ColumnFilterModeProperty = DependencyProperty.Register("ColumnFilterMode", typeof(ColumnFilterMode), typeof(ColumnBase));
        public ColumnFilterMode ColumnFilterMode { get => (ColumnFilterMode)GetValue(ColumnFilterModeProperty); set => SetValue(ColumnFilterModeProperty, value); }
        public static readonly DependencyProperty FilterPopupModeProperty = DependencyProperty.Register("FilterPopupMode", typeof(FilterPopupMode), typeof(ColumnBase));
        public FilterPopupMode FilterPopupMode { get => (FilterPopupMode)GetValue(FilterPopupModeProperty); set => SetValue(FilterPopupModeProperty, value); }
        public static readonly DependencyProperty SortOrderProperty = DependencyProperty.Register("SortOrder", typeof(ColumnSortOrder), typeof(ColumnBase));
        public ColumnSortOrder SortOrder { get => (ColumnSortOrder)GetValue(SortOrderProperty); set => SetValue(SortOrderProperty, value); }
        public static readonly DependencyProperty SortIndexProperty = DependencyProperty.Register("SortIndex", typeof(int), typeof(ColumnBase), new PropertyMetadata(-1));
        public int SortIndex { get => (int)GetValue(SortIndexProperty); set => SetValue(SortIndexProperty, value); }
        public static readonly DependencyProperty SortModeProperty = DependencyProperty.Register("SortMode", typeof(ColumnSortMode), typeof(ColumnBase));
        public ColumnSortMode SortMode { get => (ColumnSortMode)GetValue(SortModeProperty); set => SetValue(SortModeProperty, value); }
        public static readonly DependencyProperty FixedProperty = DependencyProperty.Register("Fixed", typeof(FixedStyle), typeof(ColumnBase));
        public FixedStyle Fixed { get => (FixedStyle)GetValue(FixedProperty); set => SetValue(FixedProperty, value); }
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridColumnWidth), typeof(ColumnBase));
        public GridColumnWidth Width { get => (GridColumnWidth)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public static readonly DependencyProperty IsSmartProperty = DependencyProperty.Register("IsSmart", typeof(bool), typeof(ColumnBase));
        public bool IsSmart { get => (bool)GetValue(IsSmartProperty); set => SetValue(IsSmartProperty, value); }
        public static readonly DependencyProperty UnboundTypeProperty = DependencyProperty.Register("UnboundType", typeof(UnboundColumnType), typeof(ColumnBase));
        public UnboundColumnType UnboundType { get => (UnboundColumnType)GetValue(UnboundTypeProperty); set => SetValue(UnboundTypeProperty, value); }
        public static readonly DependencyProperty UnboundExpressionProperty = DependencyProperty.Register("UnboundExpression", typeof(string), typeof(ColumnBase));
        public string UnboundExpression { get => (string)GetValue(UnboundExpressionProperty); set => SetValue(UnboundExpressionProperty, value); }
        public Type FieldType { get; } = typeof(object);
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

    public class EditFormRowData
    {
    }

    public class ViewProperties
    {
    }
}

namespace DevExpress.Xpf.Grid.DragDrop
{
    public class TreeListDragOverEventArgs : EventArgs
    {
    }

    public class TreeListDropEventArgs : EventArgs
    {
    }

    public class TreeListStartDragEventArgs : EventArgs
    {
    }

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
    public class TreeListUnboundColumnDataEventArgs : EventArgs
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
