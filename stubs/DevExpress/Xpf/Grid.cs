// Stand-in for DevExpress (DevExpress.Xpf.Grid): grid and tree list controls, views, columns, rows, summaries,
// conditional formats and their event arguments as plain WPF elements and data objects; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Core.ConditionalFormatting;

namespace DevExpress.Xpf.Grid
{
    public delegate void FilterPopupEventHandler(object sender, FilterPopupEventArgs e);

    public enum TreeDerivationMode { Selfreference, ChildNodesSelector, HierarchicalDataTemplate }

    public enum MultiSelectMode { None, Row, Cell, MultipleRow }

    public enum WaitIndicatorType { None, Panel, Row }

    public class GridControlLocalizer
    {
        public static GridControlLocalizer Active { get; } = new GridControlLocalizer();
        /// <summary>
        /// Gives the identifier's name rather than localized text as DevExpress does.
        /// </summary>
        public string GetLocalizedString(GridControlStringId id) => id.ToString();
    }

    public static class GridColumnTypeHelper
    {
        public static BaseEditSettings CreateEditSettings(Type columnType) => columnType == typeof(bool) || columnType == typeof(bool?) ? new CheckEditSettings() : columnType == typeof(DateTime) || columnType == typeof(DateTime?) ? new DateEditSettings() : (BaseEditSettings)new TextEditSettings();
    }

    public class CustomComboBoxItem
    {
        public object DisplayValue { get; set; }
        public object EditValue { get; set; }
    }

    public enum TableViewHitTest { None, Row, RowCell, ColumnHeader, ColumnHeaderPanel, GroupRow, DataArea }

    public class RowFilterEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public int ListSourceRowIndex { get; set; }
        public bool Visible { get; set; }
    }

    public abstract class DataControlBase : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(DataControlBase));
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register("FilterCriteria", typeof(CriteriaOperator), typeof(DataControlBase));
        public CriteriaOperator FilterCriteria { get => (CriteriaOperator)GetValue(FilterCriteriaProperty); set => SetValue(FilterCriteriaProperty, value); }
        public static readonly DependencyProperty FilterStringProperty = DependencyProperty.Register("FilterString", typeof(string), typeof(DataControlBase));
        public string FilterString { get => (string)GetValue(FilterStringProperty); set => SetValue(FilterStringProperty, value); }
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataControlBase));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register("CurrentItem", typeof(object), typeof(DataControlBase));
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register("AutoGenerateColumns", typeof(bool), typeof(DataControlBase));
        public bool AutoGenerateColumns { get => (bool)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
        public event ItemsSourceChangedEventHandler ItemsSourceChanged;
        public event SelectedItemChangedEventHandler SelectedItemChanged;
        public event CurrentItemChangedEventHandler CurrentItemChanged;
        public event RoutedEventHandler FilterChanged;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event CustomColumnSortEventHandler CustomColumnSort;
        public event GridColumnDataEventHandler CustomUnboundColumnData;
        /// <summary>
        /// These three do nothing here; in DevExpress RefreshData reloads rows from the source, and
        /// BeginDataUpdate and EndDataUpdate hold back updates and then apply them.
        /// </summary>
        public void RefreshData() { }
        public void BeginDataUpdate() { }
        public void EndDataUpdate() { }
        public void SelectItem(int rowHandle) { var row = GetRow(rowHandle); if (row == null) return; if (SelectedItems == null) SelectedItems = new ObservableCollection<object>(); if (!SelectedItems.Contains(row)) SelectedItems.Add(row); if (SelectedItem == null) SelectedItem = row; }
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(IList), typeof(DataControlBase));
        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(MultiSelectMode), typeof(DataControlBase));
        public MultiSelectMode SelectionMode { get => (MultiSelectMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object GetRow(int rowHandle) => ItemsSource is IList list && rowHandle >= 0 && rowHandle < list.Count ? list[rowHandle] : null;
        // The stand-in filters no rows and has no search panel, so it raises neither SubstituteFilter nor SearchStringToFilterCriteria.
        public event EventHandler<SubstituteFilterEventArgs> SubstituteFilter;
    }

    public abstract class GridDataControlBase : DataControlBase
    {
    }

    public class GridControl : GridDataControlBase, IDataControllerVisualClient
    {
        protected virtual ColumnFilterInfoBase CreateDateColumnFilterInfo(ColumnBase column) => new DateAltColumnFilterInfo(column);
        protected virtual void DoUpdateRow(int rowHandle) { }
        protected virtual FilterColumn GetFilterColumnFromGridColumn(ColumnBase column, bool getUniqueColumnValues, bool useFilterClauseHelper, bool ignoreColumnFilterMode) => new GridFilterColumn(column, useFilterClauseHelper, getUniqueColumnValues);
        protected virtual void UpdateRowCore(int controllerRowHandle) { }
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        public GridSummaryItemCollection TotalSummary { get; } = new GridSummaryItemCollection();
        public GridSummaryItemCollection GroupSummary { get; } = new GridSummaryItemCollection();
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(TableView), typeof(GridControl), new PropertyMetadata(null, (d, e) => DataViewBase.OnViewChanged(d, e)));
        public TableView View { get => (TableView)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        /// <summary>
        /// Always empty in this stub, whatever SelectedItems holds; DevExpress returns the handles
        /// of the selected rows.
        /// </summary>
        public int[] GetSelectedRowHandles() => new int[0];
        /// <summary>
        /// A row handle is taken as the index into ItemsSource, so sorting and filtering have no
        /// effect here; in DevExpress a handle follows the grid's sorted and filtered order and
        /// need not match the list index.
        /// </summary>
        public object GetRow(int rowHandle) => (ItemsSource as IList) != null && rowHandle >= 0 && rowHandle < ((IList)ItemsSource).Count ? ((IList)ItemsSource)[rowHandle] : null;
        public object GetRowByListIndex(int listIndex) => ItemsSource is IList list && listIndex >= 0 && listIndex < list.Count ? list[listIndex] : null;
        readonly DevExpress.Data.GridDataController dataController = new DevExpress.Data.GridDataController();
        public DevExpress.Data.GridDataController DataController { get { dataController.ListSource = ItemsSource; return dataController; } }
        public int FindRow(object row) => ItemsSource is IList list ? list.IndexOf(row) : -1;
        public int GetChildRowCount(int groupRowHandle) => 0;
        public int GetChildRowHandle(int groupRowHandle, int childIndex) => InvalidRowHandle;
        /// <summary>
        /// Returns its argument unchanged; in DevExpress the visible index is mapped to a row
        /// handle through sorting, grouping and filtering.
        /// </summary>
        public int GetRowHandleByVisibleIndex(int visibleIndex) => visibleIndex;
        public const int InvalidRowHandle = int.MinValue;
        public const int NewItemRowHandle = -2147483647;
        public const int AutoFilterRowHandle = -2147483646;
        public static readonly DependencyProperty IsFilterEnabledProperty = DependencyProperty.Register("IsFilterEnabled", typeof(bool), typeof(GridControl), new PropertyMetadata(true));
        public bool IsFilterEnabled { get => (bool)GetValue(IsFilterEnabledProperty); set => SetValue(IsFilterEnabledProperty, value); }
        public bool IsGroupRowExpanded(int rowHandle) => false;
        public bool IsGroupRowHandle(int rowHandle) => rowHandle < 0 && rowHandle != InvalidRowHandle;
        public event GridSelectionChangedEventHandler SelectionChanged;
        public static readonly DependencyProperty ShowLoadingPanelProperty = DependencyProperty.Register("ShowLoadingPanel", typeof(bool), typeof(GridControl));
        public bool ShowLoadingPanel { get => (bool)GetValue(ShowLoadingPanelProperty); set => SetValue(ShowLoadingPanelProperty, value); }
        public IList VisibleItems => ItemsSource as IList;
        /// <summary>
        /// Counts every item of ItemsSource with no filter applied; DevExpress counts only the rows
        /// the grid shows, group rows included.
        /// </summary>
        public int VisibleRowCount => (ItemsSource as ICollection)?.Count ?? 0;
        // Rows are not grouped here, so there are no group rows to expand or parents to find.
        public void BeginSelection() { }
        public void EndSelection() { }
        public void UnselectAll() { SelectedItems?.Clear(); SelectedItem = null; }
        public System.Threading.Tasks.Task<int> FindRowByValueAsync(string fieldName, object value) { int row = DataController.FindRowByValue(fieldName, value); return System.Threading.Tasks.Task.FromResult(row < 0 ? InvalidRowHandle : row); }
        public static readonly DependencyProperty ColumnsSourceProperty = DependencyProperty.Register("ColumnsSource", typeof(IEnumerable), typeof(GridControl));
        public IEnumerable ColumnsSource { get => (IEnumerable)GetValue(ColumnsSourceProperty); set => SetValue(ColumnsSourceProperty, value); }
        public bool IsAsyncOperationInProgress { get; }
        public bool IsGrouped => false;
        public int GetParentRowHandle(int rowHandle) => InvalidRowHandle;
        public void ExpandGroupRow(int rowHandle) { }
        public object GetCellValue(int rowHandle, string fieldName) => DevExpress.Data.Filtering.CriteriaEvaluator.GetProperty(GetRow(rowHandle), fieldName);
        public System.Threading.Tasks.Task<object> GetRowAsync(int rowHandle) => System.Threading.Tasks.Task.FromResult(GetRow(rowHandle));
        public void ExpandGroupRow(int rowHandle, bool recursive) { }
    }

    public class TreeListControl : GridDataControlBase
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(TreeListView), typeof(TreeListControl), new PropertyMetadata(null, (d, e) => DataViewBase.OnViewChanged(d, e)));
        public TreeListView View { get => (TreeListView)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public void ClearSorting() { }
        public System.Collections.ObjectModel.ObservableCollection<TreeListColumn> Columns { get; } = new System.Collections.ObjectModel.ObservableCollection<TreeListColumn>();
        public ColumnBase CurrentColumn { get; set; }
    }

    public abstract class DataViewBase : Control
    {
        public static readonly DependencyProperty FocusedRowHandleProperty = DependencyProperty.Register("FocusedRowHandle", typeof(int), typeof(DataViewBase));
        public int FocusedRowHandle { get => (int)GetValue(FocusedRowHandleProperty); set => SetValue(FocusedRowHandleProperty, value); }
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register("AllowEditing", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register("ShowGroupPanel", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public bool ShowGroupPanel { get => (bool)GetValue(ShowGroupPanelProperty); set => SetValue(ShowGroupPanelProperty, value); }
        public static readonly DependencyProperty SearchControlProperty = DependencyProperty.Register("SearchControl", typeof(SearchControl), typeof(DataViewBase));
        public SearchControl SearchControl { get => (SearchControl)GetValue(SearchControlProperty); set => SetValue(SearchControlProperty, value); }
        public static readonly DependencyProperty WaitIndicatorTypeProperty = DependencyProperty.Register("WaitIndicatorType", typeof(WaitIndicatorType), typeof(DataViewBase));
        public WaitIndicatorType WaitIndicatorType { get => (WaitIndicatorType)GetValue(WaitIndicatorTypeProperty); set => SetValue(WaitIndicatorTypeProperty, value); }
        public event GridMenuEventHandler ShowGridMenu;
        public event RowDoubleClickEventHandler RowDoubleClick;
        public event FilterPopupEventHandler ShowFilterPopup;
        /// <summary>
        /// Empty in this stub, so no editor is ever opened, ActiveEditor stays null and IsEditing
        /// stays false; in DevExpress these open and close the focused cell's editor.
        /// </summary>
        public void CloseEditor() { }
        public void ShowEditor() { }
        public virtual void MoveNextRow() { }
        public virtual void MovePrevRow() { }
        public DataControlBase DataControl { get; private set; }
        // A view belongs to the grid whose View it is set as.
        internal static void OnViewChanged(DependencyObject grid, DependencyPropertyChangedEventArgs e) { if (e.OldValue is DataViewBase oldView && oldView.DataControl == grid) oldView.DataControl = null; if (e.NewValue is DataViewBase newView) newView.DataControl = (DataControlBase)grid; }
        public bool IsRowCellMenuEnabled { get; set; } = true;
        public bool IsEditFormVisible { get; }
        public int TopRowIndex { get; set; }
        public event EventHandler<SearchStringToFilterCriteriaEventArgs> SearchStringToFilterCriteria;
    }

    public abstract class GridDataViewBase : DataViewBase
    {
    }

    public abstract class GridViewBase : GridDataViewBase
    {
        public void ScrollIntoView(object item) { }
        /// <summary>
        /// Grid is never assigned in this stub, so it is always null; in DevExpress it returns the
        /// GridControl that owns the view. DataControl is the property that OnViewChanged sets.
        /// </summary>
        public GridControl Grid { get; }
    }

    public class TableView : GridViewBase, ITableView
    {
        public event EventHandler<CustomCellAppearanceEventArgs> CustomCellAppearance;
        public event EventHandler<CustomRowAppearanceEventArgs> CustomRowAppearance;
        public static readonly DependencyProperty AutoWidthProperty = DependencyProperty.Register("AutoWidth", typeof(bool), typeof(TableView));
        public bool AutoWidth { get => (bool)GetValue(AutoWidthProperty); set => SetValue(AutoWidthProperty, value); }
        public static readonly DependencyProperty ShowSearchPanelModeProperty = DependencyProperty.Register("ShowSearchPanelMode", typeof(ShowSearchPanelMode), typeof(TableView));
        public ShowSearchPanelMode ShowSearchPanelMode { get => (ShowSearchPanelMode)GetValue(ShowSearchPanelModeProperty); set => SetValue(ShowSearchPanelModeProperty, value); }
        /// <summary>
        /// Both overloads return an empty hit info (HitTest None, RowHandle InvalidRowHandle)
        /// whatever is passed; DevExpress works out which element lies at the point or element
        /// given.
        /// </summary>
        public TableViewHitInfo CalcHitInfo(DependencyObject d) => new TableViewHitInfo();
        protected virtual DataViewBehavior CreateViewBehavior() => new GridTableViewBehavior(this);
        protected virtual IEditFormOwner CreateEditFormOwner() => new EditFormOwner(this);
        protected virtual SearchStringToFilterCriteriaEventArgs CreateSearchStringToFilterCriteriaEventArgs(string searchString, CriteriaOperator filterCriteria, List<DevExpress.Xpf.Editors.Native.FieldAndHighlightingString> highlighting) => new SearchStringToFilterCriteriaEventArgs(DataControl, searchString, filterCriteria, highlighting);
        public BaseEdit ActiveEditor { get; }
        public DefaultColumnChooserState ColumnChooserState { get; set; }
        public PopupMenu DataControlMenu { get; }
        public System.Collections.ObjectModel.ObservableCollection<FormatConditionBase> FormatConditions { get; } = new System.Collections.ObjectModel.ObservableCollection<FormatConditionBase>();
        public bool IsEditing { get; }
        public void SelectCell(int rowHandle, ColumnBase column) { }
        public GridRuntimeStringCollection RuntimeLocalizationStrings { get; set; } = new GridRuntimeStringCollection();
        public int TopRowIndex { get; set; }
        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register("SearchString", typeof(string), typeof(TableView));
        public string SearchString { get => (string)GetValue(SearchStringProperty); set => SetValue(SearchStringProperty, value); }
        public TableViewHitInfo CalcHitInfo(Point point) => new TableViewHitInfo();
        public System.Threading.Tasks.Task RefreshDataSourceAsync() => System.Threading.Tasks.Task.CompletedTask;
        public FrameworkElement ScrollContentPresenter { get; }
        // The edit form and the column chooser are not shown here (nothing is drawn); XLSX export needs a spreadsheet writer and is not rebuilt.
        public void ShowEditForm() { }
        public void ShowColumnChooser() { }
        public static readonly DependencyProperty ShowGroupedColumnsProperty = DependencyProperty.Register("ShowGroupedColumns", typeof(bool), typeof(TableView));
        public bool ShowGroupedColumns { get => (bool)GetValue(ShowGroupedColumnsProperty); set => SetValue(ShowGroupedColumnsProperty, value); }
        public void ExportToCsv(string file) => ExportToCsv(file, new DevExpress.XtraPrinting.CsvExportOptionsEx());
        // Writes the visible columns' captions and the rows' values, each data cell offered to CustomizeCell first.
        public void ExportToCsv(string file, DevExpress.XtraPrinting.CsvExportOptionsEx options) { var grid = DataControl as GridControl; var columns = grid?.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList() ?? new List<GridColumn>(); var lines = new List<string> { string.Join(",", columns.Select(c => CsvField(c.HeaderCaption ?? c.Header?.ToString() ?? c.FieldName))) }; var rows = (grid?.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>(); for (int rowHandle = 0; rowHandle < rows.Count; rowHandle++) { var values = columns.Select(c => { var cell = new DevExpress.Export.CustomizeCellEventArgs { AreaType = DevExpress.Export.SheetAreaType.DataArea, ColumnFieldName = c.FieldName, RowHandle = rowHandle, Value = DevExpress.Data.Filtering.CriteriaEvaluator.GetProperty(rows[rowHandle], c.FieldName) }; options?.RaiseCustomizeCell(cell); return Convert.ToString(cell.Value, System.Globalization.CultureInfo.CurrentCulture); }).ToList(); if ((options?.SkipEmptyRows ?? true) && values.All(string.IsNullOrEmpty)) continue; lines.Add(string.Join(",", values.Select(CsvField))); } System.IO.File.WriteAllLines(file, lines, options?.Encoding ?? System.Text.Encoding.UTF8); }
        static string CsvField(string value) => value == null ? string.Empty : value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        public void ExportToXlsx(string file, DevExpress.XtraPrinting.XlsxExportOptions options) { }
        public static readonly DependencyProperty EditFormTemplateProperty = DependencyProperty.Register("EditFormTemplate", typeof(DataTemplate), typeof(TableView));
        public DataTemplate EditFormTemplate { get => (DataTemplate)GetValue(EditFormTemplateProperty); set => SetValue(EditFormTemplateProperty, value); }
    }

    public class CardView : GridViewBase
    {
        public static readonly DependencyProperty CardTemplateProperty = DependencyProperty.Register("CardTemplate", typeof(DataTemplate), typeof(CardView));
        public DataTemplate CardTemplate { get => (DataTemplate)GetValue(CardTemplateProperty); set => SetValue(CardTemplateProperty, value); }
    }

    public class TreeListView : DataViewBase
    {
        public static readonly DependencyProperty ChildNodesSelectorProperty = DependencyProperty.Register("ChildNodesSelector", typeof(IChildNodesSelector), typeof(TreeListView));
        public IChildNodesSelector ChildNodesSelector { get => (IChildNodesSelector)GetValue(ChildNodesSelectorProperty); set => SetValue(ChildNodesSelectorProperty, value); }
        public static readonly DependencyProperty TreeDerivationModeProperty = DependencyProperty.Register("TreeDerivationMode", typeof(TreeDerivationMode), typeof(TreeListView));
        public TreeDerivationMode TreeDerivationMode { get => (TreeDerivationMode)GetValue(TreeDerivationModeProperty); set => SetValue(TreeDerivationModeProperty, value); }
        public static readonly DependencyProperty ChildNodesPathProperty = DependencyProperty.Register("ChildNodesPath", typeof(string), typeof(TreeListView));
        public string ChildNodesPath { get => (string)GetValue(ChildNodesPathProperty); set => SetValue(ChildNodesPathProperty, value); }
        public static readonly DependencyProperty KeyFieldNameProperty = DependencyProperty.Register("KeyFieldName", typeof(string), typeof(TreeListView));
        public string KeyFieldName { get => (string)GetValue(KeyFieldNameProperty); set => SetValue(KeyFieldNameProperty, value); }
        public static readonly DependencyProperty ParentFieldNameProperty = DependencyProperty.Register("ParentFieldName", typeof(string), typeof(TreeListView));
        public string ParentFieldName { get => (string)GetValue(ParentFieldNameProperty); set => SetValue(ParentFieldNameProperty, value); }
        public TreeListNodeCollection Nodes { get; } = new TreeListNodeCollection();
        public event EventHandler<TreeListNodeChangedEventArgs> NodeChanged;
        public TreeListNode GetNodeByContent(object content) => FindNode(Nodes, content);
        public static TreeListNode FindNode(IEnumerable<TreeListNode> nodes, object content) { foreach (var node in nodes) { if (Equals(node.Content, content)) return node; var found = FindNode(node.Nodes, content); if (found != null) return found; } return null; }
        public RowData FocusedRowData { get; }
        public event TreeListNodeEventHandler NodeExpanded;
        public event TreeListNodeEventHandler NodeCollapsed;
        public event EventHandler<TreeListCustomColumnSortEventArgs> CustomColumnSort;
        public void ExpandAllNodes() { foreach (var node in Nodes) node.ExpandAll(); }
        public bool EnableImmediatePosting { get; set; }
        public TreeListNode GetNodeByCellValue(string fieldName, object value) => FindNodeByCellValue(Nodes, fieldName, value);
        static TreeListNode FindNodeByCellValue(IEnumerable<TreeListNode> nodes, string fieldName, object value) { foreach (var node in nodes) { if (Equals(DevExpress.Data.Filtering.CriteriaEvaluator.GetProperty(node.Content, fieldName), value)) return node; var found = FindNodeByCellValue(node.Nodes, fieldName, value); if (found != null) return found; } return null; }
        public TreeListNode FocusedNode { get; set; }
        public void ShowEditor(bool selectAll) { }
        // No in-place editor is shown here, so ShowingEditor is not raised.
        public event TreeListShowingEditorEventHandler ShowingEditor;
    }

    public abstract class BaseColumn : FrameworkContentElement
    {
    }

    public abstract class ColumnBase : BaseColumn
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(ColumnBase));
        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ColumnBase));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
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
        /// <summary>
        /// Always typeof(object) in this stub; DevExpress reports the type of the bound field.
        /// </summary>
        public Type FieldType { get; } = typeof(object);
        public bool HasTotalSummaries => TotalSummaries.Count > 0;
        /// <summary>
        /// Never filled in this stub, so HasTotalSummaries is always false; DevExpress lists the
        /// column's computed total summaries.
        /// </summary>
        public List<GridTotalSummaryData> TotalSummaries { get; } = new List<GridTotalSummaryData>();
        public static readonly DependencyProperty GroupIndexProperty = DependencyProperty.Register("GroupIndex", typeof(int), typeof(ColumnBase), new PropertyMetadata(-1));
        public int GroupIndex { get => (int)GetValue(GroupIndexProperty); set => SetValue(GroupIndexProperty, value); }
    }

    public class GridColumn : ColumnBase
    {
    }

    public class TreeListColumn : ColumnBase
    {
    }

    public struct GridColumnWidth
    {
        public GridColumnWidth(double value) : this(value, GridColumnUnitType.Pixel) { }
        public GridColumnWidth(double value, GridColumnUnitType unitType) { Value = value; UnitType = unitType; }
        public double Value { get; }
        public GridColumnUnitType UnitType { get; }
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

    public class DefaultColumnChooserState
    {
        public Point Location { get; set; }
        public Size Size { get; set; }
    }

    public enum EditFormShowMode { None, Dialog, Inline, InlineHideRow }

    public enum GridControlRuntimeStringId { GroupFooterSummary, GroupSummary, TotalSummary, GroupFooterSummaryText }

    public enum GridControlStringId { MenuColSortByCustomOrderUp, MenuColSortByCustomOrderDown, MenuColSortByGreaterType, MenuColSortByGroupSummarySortingRemove, MenuColSortByLessType, MenuColSortBySummary, PopupFilterCaptionText }

    public class RowData : DependencyObject
    {
        public object Row { get; set; }
        public DataViewBase View { get; set; }
        public RowHandle RowHandle { get; set; }
    }

    public class GridCellData : DependencyObject
    {
        public ColumnBase Column { get; set; }
        public DataViewBase View { get; set; }
        public object Value { get; set; }
        public RowData RowData { get; set; }
        public object Row => RowData?.Row;
    }

    public class EditGridCellData : GridCellData
    {
    }

    public class TreeListNode : INotifyPropertyChanged
    {
        public object Content { get; set; }
        public bool IsExpanded { get; set; }
        public bool? IsChecked { get; set; }
        public TreeListNode ParentNode { get; set; }
        public TreeListNodeCollection Nodes { get; } = new TreeListNodeCollection();
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        public DevExpress.Utils.DefaultBoolean IsExpandButtonVisible { get; set; }
        public System.Windows.Media.ImageSource Image { get; set; }
        public void ExpandAll() { IsExpanded = true; foreach (var child in Nodes) child.ExpandAll(); }
        public bool HasChildren => Nodes.Count > 0;
        public bool IsCheckBoxEnabled { get; set; } = true;
        public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
    }

    public class TreeListNodeCollection : Collection<TreeListNode>
    {
    }

    public class TreeListNodeIterator
    {
        /// <summary>
        /// The visibleOnly argument is ignored, so the walk also enters the children of collapsed
        /// nodes; in DevExpress, passing true skips nodes that sit under a collapsed parent.
        /// </summary>
        public TreeListNodeIterator(TreeListNodeCollection nodes, bool visibleOnly) { this.pending = new Stack<TreeListNode>(nodes.Reverse()); }
        readonly Stack<TreeListNode> pending;
        public TreeListNode Current { get; set; }
        public bool MoveNext() { if (pending.Count == 0) { Current = null; return false; } Current = pending.Pop(); foreach (var child in Current.Nodes.Reverse()) pending.Push(child); return true; }
    }

    public interface IChildNodesSelector
    {
        IEnumerable SelectChildren(object item);
    }

    public abstract class SummaryItemBase : DependencyObject
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(SummaryItemBase));
        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register("DisplayFormat", typeof(string), typeof(SummaryItemBase));
        public string DisplayFormat { get => (string)GetValue(DisplayFormatProperty); set => SetValue(DisplayFormatProperty, value); }
        public static readonly DependencyProperty SummaryTypeProperty = DependencyProperty.Register("SummaryType", typeof(SummaryItemType), typeof(SummaryItemBase));
        public SummaryItemType SummaryType { get => (SummaryItemType)GetValue(SummaryTypeProperty); set => SetValue(SummaryTypeProperty, value); }
        public static readonly DependencyProperty ShowInColumnProperty = DependencyProperty.Register("ShowInColumn", typeof(string), typeof(SummaryItemBase));
        public string ShowInColumn { get => (string)GetValue(ShowInColumnProperty); set => SetValue(ShowInColumnProperty, value); }
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(SummaryItemBase));
        public object Tag { get => GetValue(TagProperty); set => SetValue(TagProperty, value); }
    }

    public class GridSummaryItem : SummaryItemBase
    {
        public static readonly DependencyProperty ShowInGroupColumnFooterProperty = DependencyProperty.Register("ShowInGroupColumnFooter", typeof(string), typeof(GridSummaryItem));
        public string ShowInGroupColumnFooter { get => (string)GetValue(ShowInGroupColumnFooterProperty); set => SetValue(ShowInGroupColumnFooterProperty, value); }
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(GridSummaryItem), new PropertyMetadata(true));
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
    }

    public class GridSummaryItemCollection : ObservableCollection<GridSummaryItem>
    {
    }

    public class GridSummaryData
    {
    }

    public class GridTotalSummaryData : GridSummaryData
    {
        public GridTotalSummaryData(SummaryItemBase item, object value, ColumnBase column) { Item = item; Value = value; Column = column; }
        public SummaryItemBase Item { get; }
        public object Value { get; }
        public ColumnBase Column { get; }
    }

    public class TableViewHitInfo
    {
        public ColumnBase Column { get; set; }
        public TableViewHitTest HitTest { get; set; }
        public bool InRow { get; set; }
        public bool InRowCell { get; set; }
        public int RowHandle { get; set; } = GridControl.InvalidRowHandle;
    }

    public class RowHandle
    {
        public RowHandle(int value) { Value = value; }
        public int Value { get; }
    }

    public class GridCellMenuInfo : GridMenuInfo
    {
        public object OriginalRow { get; set; }
        public int RowHandle { get; set; }
    }

    public class GridMenuInfo
    {
        public ColumnBase Column { get; set; }
        public PopupMenu Menu { get; set; }
    }

    public class DataViewBehavior
    {
    }

    public class GridTableViewBehavior : DataViewBehavior
    {
        protected virtual bool EndRowEdit(bool isModified) => true;
        public GridTableViewBehavior(DataViewBase view) { View = view; }
        public DataViewBase View { get; }
    }

    public class GridRuntimeStringCollection : Collection<RuntimeStringIdInfo>
    {
    }

    public class RuntimeStringIdInfo
    {
        public RuntimeStringIdInfo(GridControlRuntimeStringId id, string value) { Id = id; Value = value; }
        public GridControlRuntimeStringId Id { get; }
        public string Value { get; }
    }

    public class LightweightCellEditor : ContentControl
    {
        public ColumnBase Column { get; set; }
    }

    public class RowControl : ContentControl
    {
    }

    public class TreeListDataController
    {
        public static bool DisableThreadingProblemsDetection { get; set; }
    }

    public class InlineCollectionInfo
    {
        public string TextSource { get; set; }
    }

    public interface ITableView
    {
    }

    public interface IEditFormOwner
    {
    }

    public class EditFormOwner : IEditFormOwner
    {
        protected virtual void OnEditFormClosed(bool? saved) { }
        public EditFormOwner(ITableView view) { View = view; }
        public ITableView View { get; }
        public object Source { get; set; }
    }

    public class EditFormColumnSource
    {
    }

    public class FilterColumn
    {
        public string FieldName { get; set; }
        public object ColumnCaption { get; set; }
        public Type ColumnType { get; set; }
        public BaseEditSettings EditSettings { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplateSelector HeaderTemplateSelector { get; set; }
    }

    public class GridFilterColumn : FilterColumn
    {
        public GridFilterColumn(ColumnBase column, bool useFilterClauseHelper, bool getUniqueColumnValues) { Column = column; }
        public ColumnBase Column { get; }
    }

    public class ExcelColumnFilterSettings
    {
        public IList<object> FilterItems { get; } = new List<object>();
    }

    public class InverseBooleanConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value is bool b ? !b : value;
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value is bool b ? !b : value;
    }

    public abstract class FormatConditionBase : DependencyObject
    {
        public static readonly DependencyProperty ApplyToRowProperty = DependencyProperty.Register("ApplyToRow", typeof(bool), typeof(FormatConditionBase));
        public bool ApplyToRow { get => (bool)GetValue(ApplyToRowProperty); set => SetValue(ApplyToRowProperty, value); }
        public static readonly DependencyProperty ExpressionProperty = DependencyProperty.Register("Expression", typeof(string), typeof(FormatConditionBase));
        public string Expression { get => (string)GetValue(ExpressionProperty); set => SetValue(ExpressionProperty, value); }
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(FormatConditionBase));
        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public static readonly DependencyProperty FixedProperty = DependencyProperty.Register("Fixed", typeof(bool), typeof(FormatConditionBase));
        public bool Fixed { get => (bool)GetValue(FixedProperty); set => SetValue(FixedProperty, value); }
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(FormatConditionBase), new PropertyMetadata(true));
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public static readonly DependencyProperty PredefinedFormatNameProperty = DependencyProperty.Register("PredefinedFormatName", typeof(string), typeof(FormatConditionBase));
        public string PredefinedFormatName { get => (string)GetValue(PredefinedFormatNameProperty); set => SetValue(PredefinedFormatNameProperty, value); }
    }

    public abstract class ExpressionConditionBase : FormatConditionBase
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(Format), typeof(ExpressionConditionBase));
        public Format Format { get => (Format)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
    }

    public class FormatCondition : ExpressionConditionBase
    {
        public static readonly DependencyProperty Value1Property = DependencyProperty.Register("Value1", typeof(object), typeof(FormatCondition));
        public object Value1 { get => GetValue(Value1Property); set => SetValue(Value1Property, value); }
        public static readonly DependencyProperty Value2Property = DependencyProperty.Register("Value2", typeof(object), typeof(FormatCondition));
        public object Value2 { get => GetValue(Value2Property); set => SetValue(Value2Property, value); }
        public static readonly DependencyProperty ValueRuleProperty = DependencyProperty.Register("ValueRule", typeof(ConditionRule), typeof(FormatCondition));
        public ConditionRule ValueRule { get => (ConditionRule)GetValue(ValueRuleProperty); set => SetValue(ValueRuleProperty, value); }
    }

    public abstract class IndicatorFormatConditionBase : FormatConditionBase
    {
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(object), typeof(IndicatorFormatConditionBase));
        public object MaxValue { get => GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(object), typeof(IndicatorFormatConditionBase));
        public object MinValue { get => GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public static readonly DependencyProperty SelectiveExpressionProperty = DependencyProperty.Register("SelectiveExpression", typeof(string), typeof(IndicatorFormatConditionBase));
        public string SelectiveExpression { get => (string)GetValue(SelectiveExpressionProperty); set => SetValue(SelectiveExpressionProperty, value); }
    }

    public class ColorScaleFormatCondition : IndicatorFormatConditionBase
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(ColorScaleFormat), typeof(ColorScaleFormatCondition));
        public ColorScaleFormat Format { get => (ColorScaleFormat)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
    }

    public class DataBarFormatCondition : IndicatorFormatConditionBase
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(DataBarFormat), typeof(DataBarFormatCondition));
        public DataBarFormat Format { get => (DataBarFormat)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
    }

    public class IconSetFormatCondition : IndicatorFormatConditionBase
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(IconSetFormat), typeof(IconSetFormatCondition));
        public IconSetFormat Format { get => (IconSetFormat)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
    }

    public class TopBottomRuleFormatCondition : ExpressionConditionBase
    {
        public static readonly DependencyProperty RuleProperty = DependencyProperty.Register("Rule", typeof(TopBottomRule), typeof(TopBottomRuleFormatCondition));
        public TopBottomRule Rule { get => (TopBottomRule)GetValue(RuleProperty); set => SetValue(RuleProperty, value); }
        public static readonly DependencyProperty ThresholdProperty = DependencyProperty.Register("Threshold", typeof(double), typeof(TopBottomRuleFormatCondition));
        public double Threshold { get => (double)GetValue(ThresholdProperty); set => SetValue(ThresholdProperty, value); }
    }

    public class UniqueDuplicateRuleFormatCondition : ExpressionConditionBase
    {
        public static readonly DependencyProperty RuleProperty = DependencyProperty.Register("Rule", typeof(UniqueDuplicateRule), typeof(UniqueDuplicateRuleFormatCondition));
        public UniqueDuplicateRule Rule { get => (UniqueDuplicateRule)GetValue(RuleProperty); set => SetValue(RuleProperty, value); }
    }

    public enum FormatConditionType { Unknown, Expression, FormatCondition, ColorScaleFormatCondition, DataBarFormatCondition, IconSetFormatCondition, TopBottomRuleFormatCondition, UniqueDuplicateRuleFormatCondition }

    public enum ConditionRule { None, Equal, NotEqual, Between, NotBetween, Less, Greater, GreaterOrEqual, LessOrEqual, Expression }

    public enum TopBottomRule { TopItems, TopPercent, BottomItems, BottomPercent, AboveAverage, BelowAverage }

    public enum UniqueDuplicateRule { Unique, Duplicate }

    public class GridMenuEventArgs : RoutedEventArgs
    {
        public List<BarManagerControllerActionBase> Customizations { get; } = new List<BarManagerControllerActionBase>();
        public GridMenuType MenuType { get; set; }
        public GridMenuInfo MenuInfo { get; set; }
        public bool Handled { get; set; }
        public object TargetElement { get; set; }
    }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public class RowDoubleClickEventArgs : RoutedEventArgs
    {
        public TableViewHitInfo HitInfo { get; set; }
        public int RowHandle { get; set; }
    }

    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);

    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
        public object NewItem { get; set; }
        public object OldItem { get; set; }
    }

    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);

    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public object NewItem { get; set; }
        public object OldItem { get; set; }
        /// <summary>The grid whose selected item changed.</summary>
        public new DataControlBase Source { get => (DataControlBase)base.Source; set => base.Source = value; }
    }

    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);

    public class ItemsSourceChangedEventArgs : RoutedEventArgs
    {
        public object NewItemsSource { get; set; }
    }

    public delegate void ItemsSourceChangedEventHandler(object sender, ItemsSourceChangedEventArgs e);

    public class CustomColumnSortEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public int Result { get; set; }
        public ColumnSortOrder SortOrder { get; set; }
        public object Value1 { get; set; }
        public object Value2 { get; set; }
        public int ListSourceRowIndex1 { get; set; }
        public int ListSourceRowIndex2 { get; set; }
        public ColumnBase Column { get; set; }
        public DataControlBase Source { get; set; }
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    public class TreeListCustomColumnSortEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public TreeListNode Node1 { get; set; }
        public TreeListNode Node2 { get; set; }
        public int Result { get; set; }
        public ColumnBase Column { get; set; }
    }

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public ColumnBase Column { get; set; }
        public string DisplayText { get; set; }
        public object Value { get; set; }
        public int RowHandle { get; set; }
        public int ListSourceIndex { get; set; }
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

    public class GridColumnDataEventArgs : EventArgs
    {
        public bool IsGetData { get; set; }
        public bool IsSetData { get; set; }
        public int ListSourceRowIndex { get; set; }
        public object Value { get; set; }
        public ColumnBase Column { get; set; }
    }

    public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);

    public class CustomCellAppearanceEventArgs : DevExpress.Xpf.Core.ConditionalFormatting.CustomAppearanceEventArgs
    {
        public SelectionState CellSelectionState { get; set; }
        public SelectionState RowSelectionState { get; set; }
        public ColumnBase Column { get; set; }
        public int RowHandle { get; set; }
    }

    public class CustomRowAppearanceEventArgs : DevExpress.Xpf.Core.ConditionalFormatting.CustomAppearanceEventArgs
    {
        public SelectionState RowSelectionState { get; set; }
        public int RowHandle { get; set; }
    }

    public class FilterPopupEventArgs : RoutedEventArgs
    {
        public ColumnBase Column { get; set; }
        public DevExpress.Xpf.Editors.ComboBoxEdit ComboBoxEdit { get; set; }
        public ExcelColumnFilterSettings ExcelColumnFilterSettings { get; set; }
    }

    public class SearchStringToFilterCriteriaEventArgs : EventArgs
    {
        public SearchStringToFilterCriteriaEventArgs(DataControlBase source, string searchString, CriteriaOperator filterCriteria, List<DevExpress.Xpf.Editors.Native.FieldAndHighlightingString> highlighting) { Source = source; SearchString = searchString; Filter = filterCriteria; Highlighting = highlighting; }
        public DataControlBase Source { get; }
        public string SearchString { get; }
        public CriteriaOperator Filter { get; set; }
        public List<DevExpress.Xpf.Editors.Native.FieldAndHighlightingString> Highlighting { get; set; }
    }

    public class SubstituteFilterEventArgs : EventArgs
    {
        public CriteriaOperator Filter { get; set; }
    }

    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public class GridLayoutChangedEventArgs : EventArgs
    {
    }

    public class TreeListNodeEventArgs : RoutedEventArgs
    {
        public TreeListNode Node { get; set; }
    }

    public delegate void TreeListNodeEventHandler(object sender, TreeListNodeEventArgs e);

    public class TreeListNodeChangedEventArgs : TreeListNodeEventArgs
    {
        public NodeChangeType ChangeType { get; set; }
    }

    public enum NodeChangeType { Add, Remove, Expand, Collapse, CheckBox, Content, IsCheckBoxEnabled, Image, ExpandButtonVisibility }

    public class TreeListShowingEditorEventArgs : DevExpress.Xpf.Core.CancelRoutedEventArgs
    {
        public ColumnBase Column { get; set; }
        public int RowHandle { get; set; }
    }

    public delegate void TreeListShowingEditorEventHandler(object sender, TreeListShowingEditorEventArgs e);

    public class EditFormRowData
    {
        // The edit form's values are not kept apart from the row here, so cancelling has nothing to undo.
        public void Cancel() { }
    }
}

namespace DevExpress.Xpf.Grid.DragDrop
{
    public class TreeListDragOverEventArgs : EventArgs
    {
        public bool AllowDrop { get; set; } = true;
        public IList DraggedRows { get; set; } = new List<object>();
        public DropTargetType DropTargetType { get; set; }
        public bool Handled { get; set; }
        public bool ShowDragInfo { get; set; } = true;
        public TreeListNode TargetNode { get; set; }
    }

    public class TreeListDropEventArgs : EventArgs
    {
        public IList DraggedRows { get; set; } = new List<object>();
        public DropTargetType DropTargetType { get; set; }
        public bool Handled { get; set; }
        public TreeListNode TargetNode { get; set; }
    }

    public class TreeListStartDragEventArgs : EventArgs
    {
        public bool CanDrag { get; set; } = true;
        public TreeListNode Node { get; set; }
    }

    public class GridDragOverEventArgs : EventArgs
    {
        public bool ShowDragInfo { get; set; } = true;
        public bool AllowDrop { get; set; } = true;
        public bool Handled { get; set; }
        public IList DraggedRows { get; set; } = new List<object>();
        public DropTargetType DropTargetType { get; set; }
        public object TargetRow { get; set; }
    }

    public class GridDroppedEventArgs : EventArgs
    {
        public IList DraggedRows { get; set; } = new List<object>();
        public DropTargetType DropTargetType { get; set; }
        public object TargetRow { get; set; }
        public bool Handled { get; set; }
    }

    public class GridStartDragEventArgs : EventArgs
    {
        public bool CanDrag { get; set; } = true;
        public object Row { get; set; }
        public IList Records { get; set; } = new List<object>();
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    public class TreeListUnboundColumnDataEventArgs : EventArgs
    {
        public bool IsGetData { get; set; }
        public bool IsSetData { get; set; }
        public TreeListNode Node { get; set; }
        public object Value { get; set; }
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
        public void BeginDataUpdate() { }
        public void EndDataUpdate() { }
        public GridControl GetGridControl() => null;
        public object GetItemByKeyValue(object keyValue) => (ItemsSource as IEnumerable)?.Cast<object>().FirstOrDefault(i => string.IsNullOrEmpty(ValueMember) ? Equals(i, keyValue) : Equals(DevExpress.Data.Filtering.CriteriaEvaluator.GetProperty(i, ValueMember), keyValue));
    }

    public class LookUpEditSettings : DevExpress.Xpf.Editors.Settings.LookUpEditSettingsBase
    {
    }
}
