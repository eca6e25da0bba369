// Stand-in for DevExpress (pivot grid, charts, scheduler, property grid and map controls): plain WPF controls and
// data objects with the members callers use; nothing of their own is rendered or calculated.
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
using System.Windows.Markup;
using DevExpress.Xpf.Core.ServerMode.Native;
using DevExpress.Data.Filtering;
using DevExpress.Data.ODataLinq;
using DevExpress.Xpf.PivotGrid.Internal;

namespace DevExpress.Xpf.PivotGrid
{
    public enum FieldColumnTotalsLocation { Far, Near }

    public enum FieldRowTotalsLocation { Far, Near, Tree }

    public enum FieldSortOrder { Ascending, Descending }

    public class PivotCellEventArgs : EventArgs
    {
        public int ColumnFieldIndex { get; set; }
        public int RowFieldIndex { get; set; }
    }

    public class SortByCondition
    {
        public PivotGridField Field { get; set; }
        public object Value { get; set; }
        public SortByCondition() { }
        public SortByCondition(PivotGridField field, object value) { Field = field; Value = value; }
    }

    public class PivotGridControl : Control, INotifyPropertyChanged
    {
        protected virtual PivotGridWpfData CreateData() => new PivotGridWpfData();
        protected virtual void RaiseAsyncOperationCompleted() { }
        public PivotGridWpfData GridData { get; } = new PivotGridWpfData();
        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register("FilterCriteria", typeof(CriteriaOperator), typeof(PivotGridControl));
        public CriteriaOperator FilterCriteria { get => (CriteriaOperator)GetValue(FilterCriteriaProperty); set => SetValue(FilterCriteriaProperty, value); }
        public static readonly DependencyProperty DateTimeMeasureUnitProperty = DependencyProperty.Register("DateTimeMeasureUnit", typeof(DevExpress.Xpf.Charts.DateTimeMeasureUnit), typeof(PivotGridControl));
        public DevExpress.Xpf.Charts.DateTimeMeasureUnit DateTimeMeasureUnit { get => (DevExpress.Xpf.Charts.DateTimeMeasureUnit)GetValue(DateTimeMeasureUnitProperty); set => SetValue(DateTimeMeasureUnitProperty, value); }
        public ObservableCollection<PivotGridField> Fields { get; } = new ObservableCollection<PivotGridField>();
        public void BeginUpdate() { }
        public System.Threading.Tasks.Task EndUpdateAsync() => System.Threading.Tasks.Task.FromResult(true);
        public void ReloadData() { }
        public bool IsAsyncInProgress { get; }
        public object ThreadSafeAccessible { get; }
        public static readonly DependencyProperty BestFitProperty = DependencyProperty.Register("BestFit", typeof(bool), typeof(PivotGridControl));
        public bool BestFit { get => (bool)GetValue(BestFitProperty); set => SetValue(BestFitProperty, value); }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        // No pivot engine here: no cells are calculated, so the chart source stays the same and nothing is exported.
        public object ChartDataSource { get; } = new DevExpress.XtraPivotGrid.PivotChartDataSource();
        System.Drawing.Rectangle selection;
        public System.Drawing.Rectangle Selection { get => selection; set { if (selection == value) return; selection = value; CellSelectionChanged?.Invoke(this, new RoutedEventArgs()); } }
        public event RoutedEventHandler CellSelectionChanged;
        public void ExportToCsv(string filePath, PivotGridCsvExportOptions options) { }
        public void ExportToXlsx(string filePath, PivotGridXlsxExportOptions options) { }
        public System.Threading.Tasks.Task ReloadDataAsync() => System.Threading.Tasks.Task.CompletedTask;
        protected void RaisePropertyChanged(DependencyPropertyChangedEventArgs e, object sender) => PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(e.Property.Name));
        public event EventHandler<PivotCellEventArgs> CellDoubleClick;
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(PivotGridControl));
        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
    }

    public class PivotGridField : FrameworkContentElement
    {
        public static readonly DependencyProperty AreaProperty = DependencyProperty.Register("Area", typeof(FieldArea), typeof(PivotGridField));
        public FieldArea Area { get => (FieldArea)GetValue(AreaProperty); set => SetValue(AreaProperty, value); }
        public static readonly DependencyProperty AreaIndexProperty = DependencyProperty.Register("AreaIndex", typeof(int), typeof(PivotGridField), new PropertyMetadata(-1));
        public int AreaIndex { get => (int)GetValue(AreaIndexProperty); set => SetValue(AreaIndexProperty, value); }
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(PivotGridField));
        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public static readonly DependencyProperty CellFormatProperty = DependencyProperty.Register("CellFormat", typeof(string), typeof(PivotGridField));
        public string CellFormat { get => (string)GetValue(CellFormatProperty); set => SetValue(CellFormatProperty, value); }
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(PivotGridField));
        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public static readonly DependencyProperty GroupIntervalProperty = DependencyProperty.Register("GroupInterval", typeof(FieldGroupInterval), typeof(PivotGridField));
        public FieldGroupInterval GroupInterval { get => (FieldGroupInterval)GetValue(GroupIntervalProperty); set => SetValue(GroupIntervalProperty, value); }
        public static readonly DependencyProperty ShowGroupIntervalNameProperty = DependencyProperty.Register("ShowGroupIntervalName", typeof(bool), typeof(PivotGridField));
        public bool ShowGroupIntervalName { get => (bool)GetValue(ShowGroupIntervalNameProperty); set => SetValue(ShowGroupIntervalNameProperty, value); }
        public static readonly DependencyProperty ShowSummaryTypeNameProperty = DependencyProperty.Register("ShowSummaryTypeName", typeof(bool), typeof(PivotGridField));
        public bool ShowSummaryTypeName { get => (bool)GetValue(ShowSummaryTypeNameProperty); set => SetValue(ShowSummaryTypeNameProperty, value); }
        public ObservableCollection<SortByCondition> SortByConditions { get; } = new ObservableCollection<SortByCondition>();
        public static readonly DependencyProperty SortByFieldProperty = DependencyProperty.Register("SortByField", typeof(PivotGridField), typeof(PivotGridField));
        public PivotGridField SortByField { get => (PivotGridField)GetValue(SortByFieldProperty); set => SetValue(SortByFieldProperty, value); }
        public static readonly DependencyProperty SortOrderProperty = DependencyProperty.Register("SortOrder", typeof(FieldSortOrder), typeof(PivotGridField));
        public FieldSortOrder SortOrder { get => (FieldSortOrder)GetValue(SortOrderProperty); set => SetValue(SortOrderProperty, value); }
        public static readonly DependencyProperty SummaryTypeProperty = DependencyProperty.Register("SummaryType", typeof(FieldSummaryType), typeof(PivotGridField));
        public FieldSummaryType SummaryType { get => (FieldSummaryType)GetValue(SummaryTypeProperty); set => SetValue(SummaryTypeProperty, value); }
        public static readonly DependencyProperty TopValueCountProperty = DependencyProperty.Register("TopValueCount", typeof(int), typeof(PivotGridField));
        public int TopValueCount { get => (int)GetValue(TopValueCountProperty); set => SetValue(TopValueCountProperty, value); }
        public static readonly DependencyProperty TopValueShowOthersProperty = DependencyProperty.Register("TopValueShowOthers", typeof(bool), typeof(PivotGridField));
        public bool TopValueShowOthers { get => (bool)GetValue(TopValueShowOthersProperty); set => SetValue(TopValueShowOthersProperty, value); }
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(PivotGridField), new PropertyMetadata(true));
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public static readonly DependencyProperty ShowInCustomizationFormProperty = DependencyProperty.Register("ShowInCustomizationForm", typeof(bool), typeof(PivotGridField), new PropertyMetadata(true));
        public bool ShowInCustomizationForm { get => (bool)GetValue(ShowInCustomizationFormProperty); set => SetValue(ShowInCustomizationFormProperty, value); }
        public static readonly DependencyProperty ShowInExpressionEditorProperty = DependencyProperty.Register("ShowInExpressionEditor", typeof(bool), typeof(PivotGridField), new PropertyMetadata(true));
        public bool ShowInExpressionEditor { get => (bool)GetValue(ShowInExpressionEditorProperty); set => SetValue(ShowInExpressionEditorProperty, value); }
        public static readonly DependencyProperty ShowInPrefilterProperty = DependencyProperty.Register("ShowInPrefilter", typeof(bool), typeof(PivotGridField), new PropertyMetadata(true));
        public bool ShowInPrefilter { get => (bool)GetValue(ShowInPrefilterProperty); set => SetValue(ShowInPrefilterProperty, value); }
    }

    public enum FieldArea { RowArea, ColumnArea, FilterArea, DataArea }

    public enum FieldGroupInterval { Default, Date, DateDay, DateDayOfWeek, DateDayOfYear, DateWeekOfMonth, DateWeekOfYear, DateMonth, DateQuarter, DateYear, YearAge, MonthAge, WeekAge, DayAge, Alphabetical, Numeric, Hour, Minute, Second, DateMonthYear, DateQuarterYear, DateHour, DateHourMinute, DateHourMinuteSecond, Custom, DateWeekYear }

    public enum FieldSummaryType { Count, Sum, Min, Max, Average, StdDev, StdDevp, Var, Varp, Custom, CountDistinct, Median, Mode }

    public class PivotGridCsvExportOptions
    {
        public DevExpress.Export.ExportType ExportType { get; set; }
    }

    public class PivotGridXlsxExportOptions
    {
        public DevExpress.Export.ExportType ExportType { get; set; }
    }

    public class PivotFieldEventArgs : EventArgs
    {
        public PivotFieldEventArgs(PivotGridField field) { Field = field; }
        public PivotGridField Field { get; }
    }

    public class DataAreaElement
    {
    }
}

namespace DevExpress.Xpf.PivotGrid.Internal
{
    public class PivotGridWpfData : DevExpress.XtraPivotGrid.Data.PivotGridData
    {
    }
}

namespace DevExpress.Xpf.PivotGrid.OLAP.Filtering.Languages
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.PivotGrid.WpfCloudDataSource
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraPivotGrid
{
    public class PivotChartDataSourceOptions
    {
        public bool AutoTransposeChart { get; set; }
    }

    public class PivotChartDataSource
    {
        public void InvalidateChartData() { }
        public void InvalidateChartDataSourceCells() { }
        public PivotChartDataSourceOptions Options { get; } = new PivotChartDataSourceOptions();
    }
}

namespace DevExpress.XtraPivotGrid.Data
{
    public class PivotGridFilterOptions
    {
        public bool Enabled { get; set; } = true;
    }

    public class PivotGridData
    {
        public int ColumnCellCount { get; set; }
        public PivotGridFilterOptions Filter { get; } = new PivotGridFilterOptions();
        public DevExpress.PivotGrid.ServerMode.PivotState VisualItemsState { get; set; }
    }

    public interface IColumn
    {
    }
}

namespace DevExpress.XtraPivotGrid.Localization
{
    public class PivotGridLocalizer
    {
        public static PivotGridLocalizer Active { get; set; }
    }

    public class PivotGridResLocalizer : PivotGridLocalizer
    {
        public virtual string GetLocalizedString(PivotGridStringId id) => id.ToString();
    }

    public enum PivotGridStringId { GrandTotal, Total, ConditionAverage, ConditionCount, ConditionMax, ConditionMin, ConditionMultiplication, ConditionNoCalculation, ConditionStdDev, ConditionSum, cbDragDropFieldsCaption }
}

namespace DevExpress.PivotGrid
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.PivotGrid.DataCalculation
{
    public interface ICustomFunctionsProvider
    {
        ICustomFunctionOperator GetCustomFunction(string name);
    }
}

namespace DevExpress.PivotGrid.QueryMode
{
    public class QueryAreas<TColumn>
    {
        public QueryArea ColumnValues { get; } = new QueryArea();
        public QueryArea RowValues { get; } = new QueryArea();
    }

    public class QueryArea
    {
        public QueryMember[] GetHierarchyMembers(int index) => null;
    }

    public class QueryMember
    {
    }

    public class QueryMetadata<TColumn>
    {
        public DevExpress.PivotGrid.DataCalculation.ICustomFunctionsProvider CustomFunctionsProvider { get; set; }
    }

    public class QueryDataSource<TColumn>
    {
    }

    public class QueryDataSourceModel<TColumn>
    {
        public QueryAreas<TColumn> Areas { get; } = new QueryAreas<TColumn>();
    }

    public abstract class QueryExecutorBase<TColumn, TCriteria>
    {
    }

    public interface IPivotQueryExecutor
    {
    }
}

namespace DevExpress.PivotGrid.ServerMode
{
    public class ServerModeColumn
    {
    }

    public class ServerModeDataSource : DevExpress.PivotGrid.QueryMode.QueryDataSource<ServerModeColumn>
    {
        public ServerModeDataSource(DevExpress.PivotGrid.QueryMode.IPivotQueryExecutor executor) : this(executor, false) { }
        public ServerModeDataSource(DevExpress.PivotGrid.QueryMode.IPivotQueryExecutor executor, bool caseSensitiveDataBinding) { Executor = executor; CaseSensitiveDataBinding = caseSensitiveDataBinding; }
        public DevExpress.PivotGrid.QueryMode.IPivotQueryExecutor Executor { get; }
        protected virtual DevExpress.PivotGrid.QueryMode.QueryDataSource<ServerModeColumn> CreateInstance() => null;
        public bool CaseSensitiveDataBinding { get; set; }
        public DevExpress.PivotGrid.QueryMode.QueryMetadata<ServerModeColumn> Metadata { get; set; }
    }

    public class ServerModeDrillDownQueryCriteria
    {
        public CriteriaOperator Filter { get; set; }
    }

    public class CriteriaColumn
    {
    }

    public class PivotState
    {
        public object QueryModeModel { get; set; }
    }
}

namespace DevExpress.PivotGrid.ServerMode.Queryable
{
    public interface ICustomFunctionExpandableToSimple
    {
        CriteriaOperator Expand(CriteriaOperatorCollection operands, bool isServerMode);
    }

    public class QueryableQueryExecutor : DevExpress.PivotGrid.QueryMode.IPivotQueryExecutor
    {
        public QueryableQueryExecutor(IQueryable queryable) { Queryable = queryable; }
        public IQueryable Queryable { get; }
        public QuerySyntaxHelper SyntaxHelper { get; } = new QuerySyntaxHelper();
    }

    public class QuerySyntaxHelper
    {
        public bool IsEntity { get; set; }
        public bool IsPostgre { get; set; }
        public bool EscapeIdentifier { get; set; }
    }

    public class EntityCriteriaHelper
    {
        public EntityCriteriaHelper(System.Reflection.Assembly assembly) { Assembly = assembly; }
        public System.Reflection.Assembly Assembly { get; }
        public int DateFirst { get; set; } = 7;
        protected virtual Type DBFunctionsType => typeof(DbFunctions);
        protected virtual Type SqlFunctionsType => typeof(SqlFunctions);
    }

    public static class DbFunctions
    {
    }

    public static class SqlFunctions
    {
    }
}

namespace DevExpress.Xpf.Charts
{
    public enum DateTimeMeasureUnit { Millisecond, Second, Minute, Hour, Day, Week, Month, Quarter, Year, Unknwon }

    public partial class ChartControl : Control
    {
        public void ExportToImage(string filePath, DevExpress.XtraPrinting.ImageExportOptions options) { }
        public void ExportToPdf(string filePath) { }
        public void ExportToImage(System.IO.Stream stream) { }
    }

    public enum HorizontalPosition { LeftOutside, Left, Center, Right, RightOutside }

    public enum VerticalPosition { TopOutside, Top, Center, Bottom, BottomOutside }
}

namespace DevExpress.Xpf.Scheduling
{
    public class DataSource : DependencyObject
    {
        public AppointmentLabelMappings AppointmentLabelMappings { get; set; }
        public object AppointmentLabelsSource { get; set; }
        public AppointmentMappings AppointmentMappings { get; set; } = new AppointmentMappings();
        public object AppointmentsSource { get; set; }
    }

    public class SchedulerControl : Control
    {
        public static readonly DependencyProperty ActiveViewIndexProperty = DependencyProperty.Register("ActiveViewIndex", typeof(int), typeof(SchedulerControl));
        public int ActiveViewIndex { get => (int)GetValue(ActiveViewIndexProperty); set => SetValue(ActiveViewIndexProperty, value); }
        public static readonly DependencyProperty AllowAppointmentCopyProperty = DependencyProperty.Register("AllowAppointmentCopy", typeof(bool), typeof(SchedulerControl), new PropertyMetadata(true));
        public bool AllowAppointmentCopy { get => (bool)GetValue(AllowAppointmentCopyProperty); set => SetValue(AllowAppointmentCopyProperty, value); }
        public static readonly DependencyProperty AllowAppointmentCreateProperty = DependencyProperty.Register("AllowAppointmentCreate", typeof(bool), typeof(SchedulerControl), new PropertyMetadata(true));
        public bool AllowAppointmentCreate { get => (bool)GetValue(AllowAppointmentCreateProperty); set => SetValue(AllowAppointmentCreateProperty, value); }
        public static readonly DependencyProperty AllowAppointmentDeleteProperty = DependencyProperty.Register("AllowAppointmentDelete", typeof(bool), typeof(SchedulerControl), new PropertyMetadata(true));
        public bool AllowAppointmentDelete { get => (bool)GetValue(AllowAppointmentDeleteProperty); set => SetValue(AllowAppointmentDeleteProperty, value); }
        public static readonly DependencyProperty AllowAppointmentDragProperty = DependencyProperty.Register("AllowAppointmentDrag", typeof(bool), typeof(SchedulerControl), new PropertyMetadata(true));
        public bool AllowAppointmentDrag { get => (bool)GetValue(AllowAppointmentDragProperty); set => SetValue(AllowAppointmentDragProperty, value); }
        public static readonly DependencyProperty AllowAppointmentDragBetweenResourcesProperty = DependencyProperty.Register("AllowAppointmentDragBetweenResources", typeof(bool), typeof(SchedulerControl), new PropertyMetadata(true));
        public bool AllowAppointmentDragBetweenResources { get => (bool)GetValue(AllowAppointmentDragBetweenResourcesProperty); set => SetValue(AllowAppointmentDragBetweenResourcesProperty, value); }
        public static readonly DependencyProperty AllowAppointmentResizeProperty = DependencyProperty.Register("AllowAppointmentResize", typeof(bool), typeof(SchedulerControl), new PropertyMetadata(true));
        public bool AllowAppointmentResize { get => (bool)GetValue(AllowAppointmentResizeProperty); set => SetValue(AllowAppointmentResizeProperty, value); }
        public static readonly DependencyProperty AllowInplaceEditorProperty = DependencyProperty.Register("AllowInplaceEditor", typeof(bool), typeof(SchedulerControl), new PropertyMetadata(true));
        public bool AllowInplaceEditor { get => (bool)GetValue(AllowInplaceEditorProperty); set => SetValue(AllowInplaceEditorProperty, value); }
        public event AppointmentWindowShowingEventHandler AppointmentWindowShowing;
        public event CustomAppointmentBackgroundEventHandler CustomAppointmentBackground;
        public DataSource DataSource { get; set; }
        public DayOfWeek FirstDayOfWeek { get; set; }
        public event GotoDateWindowShowingEventHandler GotoDateWindowShowing;
        public DevExpress.XtraScheduler.SchedulerGroupType GroupType { get; set; }
        public SchedulerOptionsWindows OptionsWindows { get; } = new SchedulerOptionsWindows();
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public System.Collections.ObjectModel.ObservableCollection<AppointmentItem> SelectedAppointments { get; } = new System.Collections.ObjectModel.ObservableCollection<AppointmentItem>();
        public static readonly DependencyProperty SelectedIntervalProperty = DependencyProperty.Register("SelectedInterval", typeof(DevExpress.Mvvm.DateTimeRange), typeof(SchedulerControl));
        public DevExpress.Mvvm.DateTimeRange SelectedInterval { get => (DevExpress.Mvvm.DateTimeRange)GetValue(SelectedIntervalProperty); set => SetValue(SelectedIntervalProperty, value); }
        public DateTime Start { get; set; }
        public IList<DevExpress.Mvvm.DateTimeRange> VisibleIntervals { get; } = new List<DevExpress.Mvvm.DateTimeRange>();
        public event VisibleIntervalsChangedEventHandler VisibleIntervalsChanged;
        public TimeSpanRange WorkTime { get; set; }
        SchedulerCommands commands;
        public SchedulerCommands Commands => commands ?? (commands = new SchedulerCommands(this));
        // The go-to-date window's content is not rebuilt: the window holds the view model, and a handler may host it.
        public void ShowGotoDateWindow(DateTime date) { var model = new GotoDateViewModel { Date = date }; GotoDateWindowShowing?.Invoke(this, new GotoDateWindowShowingEventArgs { ViewModel = model, Window = new Window { DataContext = model } }); }
    }

    public class SchedulerCommands
    {
        // Navigation moves the start by the span of the visible intervals (a day when none is known).
        public SchedulerCommands(SchedulerControl scheduler) { NavigateViewBackwardCommand = new DevExpress.Mvvm.DelegateCommand(() => scheduler.Start -= VisibleSpan(scheduler)); NavigateViewForwardCommand = new DevExpress.Mvvm.DelegateCommand(() => scheduler.Start += VisibleSpan(scheduler)); GoToTodayCommand = new DevExpress.Mvvm.DelegateCommand(() => scheduler.Start = DateTime.Today); }
        static TimeSpan VisibleSpan(SchedulerControl scheduler) => scheduler.VisibleIntervals.Count > 0 ? scheduler.VisibleIntervals[scheduler.VisibleIntervals.Count - 1].End - scheduler.VisibleIntervals[0].Start : TimeSpan.FromDays(1);
        public ICommand NavigateViewBackwardCommand { get; }
        public ICommand NavigateViewForwardCommand { get; }
        public ICommand GoToTodayCommand { get; }
    }

    public class GotoDateViewModel
    {
        public DateTime Date { get; set; }
    }

    public class AppointmentItem
    {
        public object Id { get; set; }
        public object LabelId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Subject { get; set; }
    }

    public class AppointmentMappings
    {
        public Mapping AllDay { get; set; }
        public Mapping Description { get; set; }
        public Mapping End { get; set; }
        public Mapping Id { get; set; }
        public Mapping LabelId { get; set; }
        public Mapping Start { get; set; }
        public Mapping Subject { get; set; }
        public Mapping Location { get; set; }
    }

    public class AppointmentLabelMappings
    {
        public Mapping Color { get; set; }
        public Mapping Id { get; set; }
        public Mapping Caption { get; set; }
    }

    public class AppointmentWindowShowingEventArgs : DevExpress.Xpf.Core.CancelRoutedEventArgs
    {
        public AppointmentItem Appointment { get; set; }
        public Window Window { get; set; }
    }

    public delegate void AppointmentWindowShowingEventHandler(object sender, AppointmentWindowShowingEventArgs e);

    public class CustomAppointmentBackgroundEventArgs : EventArgs
    {
        public AppointmentItem AppointmentItem { get; set; }
        public System.Windows.Media.Brush Background { get; set; }
    }

    public delegate void CustomAppointmentBackgroundEventHandler(object sender, CustomAppointmentBackgroundEventArgs e);

    public class GotoDateWindowShowingEventArgs : DevExpress.Xpf.Core.CancelRoutedEventArgs
    {
        public GotoDateViewModel ViewModel { get; set; } = new GotoDateViewModel();
        public Window Window { get; set; }
    }

    public delegate void GotoDateWindowShowingEventHandler(object sender, GotoDateWindowShowingEventArgs e);

    public class PopupMenuShowingEventArgs : RoutedEventArgs
    {
        public object Menu { get; set; }
        public ContextMenuType MenuType { get; set; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class VisibleIntervalsChangedEventArgs : EventArgs
    {
        public IList<DateTime> VisibleDates { get; set; } = new List<DateTime>();
        public IList<DevExpress.Mvvm.DateTimeRange> VisibleIntervals { get; set; } = new List<DevExpress.Mvvm.DateTimeRange>();
    }

    public delegate void VisibleIntervalsChangedEventHandler(object sender, VisibleIntervalsChangedEventArgs e);

    public enum ContextMenuType { CellContextMenu, AppointmentContextMenu }

    public struct TimeSpanRange
    {
        public TimeSpanRange(TimeSpan start, TimeSpan end) { Start = start; End = end; }
        public TimeSpan Start { get; }
        public TimeSpan End { get; }
    }

    public class SchedulerOptionsWindows
    {
        public Type GotoDateWindowType { get; set; }
        public Type AppointmentWindowType { get; set; }
    }

    public class Mapping
    {
        public Mapping() { }
        public Mapping(string fieldName) { FieldName = fieldName; }
        public string FieldName { get; set; }
    }
}

namespace DevExpress.Xpf.Scheduling.Common
{
    public class SchedulerLocalizer
    {
        protected virtual void PopulateStringTable() { }
        protected void AddString(SchedulerStringId id, string value) { strings[id] = value; }
        readonly Dictionary<SchedulerStringId, string> strings = new Dictionary<SchedulerStringId, string>();
        public static SchedulerLocalizer Active { get; set; }
    }

    public enum SchedulerStringId { Caption_Appointment, Menu_ContextMenuItemCaptionCopy, Menu_ContextMenuItemCaptionDelete, Menu_ContextMenuItemCaptionInsert, Menu_ContextMenuItemCaptionMove, Menu_ContextMenuItemCaptionProperties }
}

namespace DevExpress.Xpf.Scheduling.Visual
{
    public class AppointmentWindow : Window
    {
    }
}

namespace DevExpress.Xpf.Scheduling.VisualData
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.XtraScheduler
{
    public enum SchedulerGroupType { None, Date, Resource }

    public enum AppointmentType { Normal, Pattern, Occurrence, ChangedOccurrence, DeletedOccurrence }
}

namespace DevExpress.XtraScheduler.iCalendar
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.PropertyGrid
{
    public class PropertyGridControl : Control
    {
    }

    public class CustomExpandEventArgs : EventArgs
    {
        public bool IsExpanded { get; set; }
        public bool IsInitializing { get; set; }
    }
}

namespace DevExpress.Xpf.PropertyGrid.Designer
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Map
{
    [ContentProperty("Layers")]
    public class MapControl : Control
    {
        public bool UseSprings { get; set; } = true;
        public static readonly DependencyProperty CenterPointProperty = DependencyProperty.Register("CenterPoint", typeof(GeoPoint), typeof(MapControl));
        public GeoPoint CenterPoint { get => (GeoPoint)GetValue(CenterPointProperty); set => SetValue(CenterPointProperty, value); }
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(double), typeof(MapControl), new PropertyMetadata(1.0));
        public double ZoomLevel { get => (double)GetValue(ZoomLevelProperty); set => SetValue(ZoomLevelProperty, value); }
        public void Zoom(double zoomLevel) { ZoomLevel = zoomLevel; }
        public LayerCollection Layers { get; } = new LayerCollection();
    }

    public class GeoPoint
    {
        public GeoPoint(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class LayerCollection : ObservableCollection<LayerBase>
    {
    }

    public abstract class LayerBase : Control
    {
    }

    [ContentProperty("DataProvider")]
    public class ImageLayer : LayerBase
    {
        public static readonly DependencyProperty DataProviderProperty = DependencyProperty.Register("DataProvider", typeof(MapDataProviderBase), typeof(ImageLayer));
        public MapDataProviderBase DataProvider { get => (MapDataProviderBase)GetValue(DataProviderProperty); set => SetValue(DataProviderProperty, value); }
    }

    public abstract class MapDataProviderBase : DependencyObject
    {
    }

    public class OpenStreetMapDataProvider : MapDataProviderBase
    {
    }

    [ContentProperty("Data")]
    public class VectorLayer : LayerBase
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(MapDataAdapterBase), typeof(VectorLayer));
        public MapDataAdapterBase Data { get => (MapDataAdapterBase)GetValue(DataProperty); set => SetValue(DataProperty, value); }
    }

    public abstract class MapDataAdapterBase : FrameworkElement
    {
    }

    public class ListSourceDataAdapter : MapDataAdapterBase
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(ListSourceDataAdapter));
        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public static readonly DependencyProperty MappingsProperty = DependencyProperty.Register("Mappings", typeof(MapItemMappingInfo), typeof(ListSourceDataAdapter));
        public MapItemMappingInfo Mappings { get => (MapItemMappingInfo)GetValue(MappingsProperty); set => SetValue(MappingsProperty, value); }
        public static readonly DependencyProperty ItemSettingsProperty = DependencyProperty.Register("ItemSettings", typeof(MapItemSettingsBase), typeof(ListSourceDataAdapter));
        public MapItemSettingsBase ItemSettings { get => (MapItemSettingsBase)GetValue(ItemSettingsProperty); set => SetValue(ItemSettingsProperty, value); }
    }

    public class MapItemMappingInfo : DependencyObject
    {
        public static readonly DependencyProperty LatitudeProperty = DependencyProperty.Register("Latitude", typeof(string), typeof(MapItemMappingInfo));
        public string Latitude { get => (string)GetValue(LatitudeProperty); set => SetValue(LatitudeProperty, value); }
        public static readonly DependencyProperty LongitudeProperty = DependencyProperty.Register("Longitude", typeof(string), typeof(MapItemMappingInfo));
        public string Longitude { get => (string)GetValue(LongitudeProperty); set => SetValue(LongitudeProperty, value); }
    }

    public abstract class MapItemSettingsBase : DependencyObject
    {
    }

    public class MapPushpinSettings : MapItemSettingsBase
    {
    }
}

namespace DevExpress.Xpf.Core.ConditionalFormatting
{
    public class Format : DependencyObject
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(System.Windows.Media.Brush), typeof(Format));
        public System.Windows.Media.Brush Background { get => (System.Windows.Media.Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(System.Windows.Media.FontFamily), typeof(Format));
        public System.Windows.Media.FontFamily FontFamily { get => (System.Windows.Media.FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Format));
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public static readonly DependencyProperty FontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(Format));
        public FontStretch FontStretch { get => (FontStretch)GetValue(FontStretchProperty); set => SetValue(FontStretchProperty, value); }
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Format));
        public FontStyle FontStyle { get => (FontStyle)GetValue(FontStyleProperty); set => SetValue(FontStyleProperty, value); }
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Format));
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(System.Windows.Media.Brush), typeof(Format));
        public System.Windows.Media.Brush Foreground { get => (System.Windows.Media.Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(System.Windows.Media.ImageSource), typeof(Format));
        public System.Windows.Media.ImageSource Icon { get => (System.Windows.Media.ImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public static readonly DependencyProperty IconVerticalAlignmentProperty = DependencyProperty.Register("IconVerticalAlignment", typeof(VerticalAlignment), typeof(Format));
        public VerticalAlignment IconVerticalAlignment { get => (VerticalAlignment)GetValue(IconVerticalAlignmentProperty); set => SetValue(IconVerticalAlignmentProperty, value); }
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(Format));
        public TextDecorationCollection TextDecorations { get => (TextDecorationCollection)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
    }

    public class ColorScaleFormat : DependencyObject
    {
        public static readonly DependencyProperty ColorMaxProperty = DependencyProperty.Register("ColorMax", typeof(System.Windows.Media.Color), typeof(ColorScaleFormat));
        public System.Windows.Media.Color ColorMax { get => (System.Windows.Media.Color)GetValue(ColorMaxProperty); set => SetValue(ColorMaxProperty, value); }
        public static readonly DependencyProperty ColorMiddleProperty = DependencyProperty.Register("ColorMiddle", typeof(System.Windows.Media.Color), typeof(ColorScaleFormat));
        public System.Windows.Media.Color ColorMiddle { get => (System.Windows.Media.Color)GetValue(ColorMiddleProperty); set => SetValue(ColorMiddleProperty, value); }
        public static readonly DependencyProperty ColorMinProperty = DependencyProperty.Register("ColorMin", typeof(System.Windows.Media.Color), typeof(ColorScaleFormat));
        public System.Windows.Media.Color ColorMin { get => (System.Windows.Media.Color)GetValue(ColorMinProperty); set => SetValue(ColorMinProperty, value); }
    }

    public class DataBarFormat : DependencyObject
    {
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(System.Windows.Media.Brush), typeof(DataBarFormat));
        public System.Windows.Media.Brush BorderBrush { get => (System.Windows.Media.Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public static readonly DependencyProperty BorderBrushNegativeProperty = DependencyProperty.Register("BorderBrushNegative", typeof(System.Windows.Media.Brush), typeof(DataBarFormat));
        public System.Windows.Media.Brush BorderBrushNegative { get => (System.Windows.Media.Brush)GetValue(BorderBrushNegativeProperty); set => SetValue(BorderBrushNegativeProperty, value); }
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(double), typeof(DataBarFormat));
        public double BorderThickness { get => (double)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(System.Windows.Media.Brush), typeof(DataBarFormat));
        public System.Windows.Media.Brush Fill { get => (System.Windows.Media.Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public static readonly DependencyProperty FillNegativeProperty = DependencyProperty.Register("FillNegative", typeof(System.Windows.Media.Brush), typeof(DataBarFormat));
        public System.Windows.Media.Brush FillNegative { get => (System.Windows.Media.Brush)GetValue(FillNegativeProperty); set => SetValue(FillNegativeProperty, value); }
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(DataBarFormat));
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public static readonly DependencyProperty ZeroLineBrushProperty = DependencyProperty.Register("ZeroLineBrush", typeof(System.Windows.Media.Brush), typeof(DataBarFormat));
        public System.Windows.Media.Brush ZeroLineBrush { get => (System.Windows.Media.Brush)GetValue(ZeroLineBrushProperty); set => SetValue(ZeroLineBrushProperty, value); }
        public static readonly DependencyProperty ZeroLineThicknessProperty = DependencyProperty.Register("ZeroLineThickness", typeof(double), typeof(DataBarFormat));
        public double ZeroLineThickness { get => (double)GetValue(ZeroLineThicknessProperty); set => SetValue(ZeroLineThicknessProperty, value); }
    }

    public class IconSetFormat : DependencyObject
    {
        public static readonly DependencyProperty ElementThresholdTypeProperty = DependencyProperty.Register("ElementThresholdType", typeof(ConditionalFormattingValueType), typeof(IconSetFormat));
        public ConditionalFormattingValueType ElementThresholdType { get => (ConditionalFormattingValueType)GetValue(ElementThresholdTypeProperty); set => SetValue(ElementThresholdTypeProperty, value); }
        public static readonly DependencyProperty ElementsProperty = DependencyProperty.Register("Elements", typeof(IconSetElementCollection), typeof(IconSetFormat));
        public IconSetElementCollection Elements { get => (IconSetElementCollection)GetValue(ElementsProperty); set => SetValue(ElementsProperty, value); }
        public static readonly DependencyProperty IconSetTypeProperty = DependencyProperty.Register("IconSetType", typeof(DevExpress.Export.Xl.XlCondFmtIconSetType), typeof(IconSetFormat));
        public DevExpress.Export.Xl.XlCondFmtIconSetType IconSetType { get => (DevExpress.Export.Xl.XlCondFmtIconSetType)GetValue(IconSetTypeProperty); set => SetValue(IconSetTypeProperty, value); }
        public static readonly DependencyProperty IconVerticalAlignmentProperty = DependencyProperty.Register("IconVerticalAlignment", typeof(VerticalAlignment), typeof(IconSetFormat));
        public VerticalAlignment IconVerticalAlignment { get => (VerticalAlignment)GetValue(IconVerticalAlignmentProperty); set => SetValue(IconVerticalAlignmentProperty, value); }
    }

    public class IconSetElement : DependencyObject
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(System.Windows.Media.ImageSource), typeof(IconSetElement));
        public System.Windows.Media.ImageSource Icon { get => (System.Windows.Media.ImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public static readonly DependencyProperty ThresholdComparisonTypeProperty = DependencyProperty.Register("ThresholdComparisonType", typeof(ThresholdComparisonType), typeof(IconSetElement));
        public ThresholdComparisonType ThresholdComparisonType { get => (ThresholdComparisonType)GetValue(ThresholdComparisonTypeProperty); set => SetValue(ThresholdComparisonTypeProperty, value); }
        public static readonly DependencyProperty ThresholdProperty = DependencyProperty.Register("Threshold", typeof(double), typeof(IconSetElement));
        public double Threshold { get => (double)GetValue(ThresholdProperty); set => SetValue(ThresholdProperty, value); }
    }

    public class IconSetElementCollection : List<IconSetElement>
    {
    }

    public enum ConditionalFormattingValueType { Number, Percent, Auto }

    public enum ThresholdComparisonType { Greater, GreaterOrEqual }

    public class CustomAppearanceEventArgs : EventArgs
    {
        public object ConditionalValue { get; set; }
        public bool Handled { get; set; }
        public object OriginalValue { get; set; }
        public DependencyProperty Property { get; set; }
        public object Result { get; set; }
    }
}

namespace DevExpress.Xpf.Core.ConditionalFormatting.Native
{
    public class ConditionalFormattingHelper<T>
    {
    }
}

namespace DevExpress.Xpf.Core.DataSources
{
    public abstract class ListSourceDataSourceBase : Control
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(IListSource), typeof(ListSourceDataSourceBase));
        public IListSource Data { get => (IListSource)GetValue(DataProperty); set => SetValue(DataProperty, value); }
        public static readonly DependencyProperty AreSourceRowsThreadSafeProperty = DependencyProperty.Register("AreSourceRowsThreadSafe", typeof(bool), typeof(ListSourceDataSourceBase));
        public bool AreSourceRowsThreadSafe { get => (bool)GetValue(AreSourceRowsThreadSafeProperty); set => SetValue(AreSourceRowsThreadSafeProperty, value); }
        public static readonly DependencyProperty KeyExpressionProperty = DependencyProperty.Register("KeyExpression", typeof(string), typeof(ListSourceDataSourceBase));
        public string KeyExpression { get => (string)GetValue(KeyExpressionProperty); set => SetValue(KeyExpressionProperty, value); }
    }
}

namespace DevExpress.Xpf.Core.ServerMode
{
    public class ODataInstantFeedbackDataSource : DevExpress.Xpf.Core.DataSources.ListSourceDataSourceBase
    {
        protected virtual WcfInstantFeedbackDataSourceWrapper CreateDataSourceWrapper() => null;
        protected virtual void Data_GetSource(object sender, GetSourceEventArgs e) { }
        protected virtual void Data_DismissSource(object sender, GetSourceEventArgs e) { }
        public static readonly DependencyProperty KeyExpressionProperty = DependencyProperty.Register("KeyExpression", typeof(string), typeof(ODataInstantFeedbackDataSource));
        public string KeyExpression { get => (string)GetValue(KeyExpressionProperty); set => SetValue(KeyExpressionProperty, value); }
        public object ContextField { get; set; }
        public object QueryField { get; set; }
        public string KeyExpressionField { get; set; }
        protected static string[] CreateKeyExpressionArray(string keyExpression) => (keyExpression ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim()).ToArray();
        public static readonly DependencyProperty DataServiceContextProperty = DependencyProperty.Register("DataServiceContext", typeof(object), typeof(ODataInstantFeedbackDataSource));
        public object DataServiceContext { get => GetValue(DataServiceContextProperty); set => SetValue(DataServiceContextProperty, value); }
        public static readonly DependencyProperty QueryProperty = DependencyProperty.Register("Query", typeof(IQueryable), typeof(ODataInstantFeedbackDataSource));
        public IQueryable Query { get => (IQueryable)GetValue(QueryProperty); set => SetValue(QueryProperty, value); }
    }

    public class WcfInstantFeedbackDataSource : DevExpress.Xpf.Core.DataSources.ListSourceDataSourceBase
    {
        public static readonly DependencyProperty DataServiceContextProperty = DependencyProperty.Register("DataServiceContext", typeof(object), typeof(WcfInstantFeedbackDataSource));
        public object DataServiceContext { get => GetValue(DataServiceContextProperty); set => SetValue(DataServiceContextProperty, value); }
        public static readonly DependencyProperty QueryProperty = DependencyProperty.Register("Query", typeof(IQueryable), typeof(WcfInstantFeedbackDataSource));
        public IQueryable Query { get => (IQueryable)GetValue(QueryProperty); set => SetValue(QueryProperty, value); }
        public static readonly DependencyProperty UseExtendedDataQueryProperty = DependencyProperty.Register("UseExtendedDataQuery", typeof(bool), typeof(WcfInstantFeedbackDataSource));
        public bool UseExtendedDataQuery { get => (bool)GetValue(UseExtendedDataQueryProperty); set => SetValue(UseExtendedDataQueryProperty, value); }
    }

    public class EntityInstantFeedbackDataSource : DevExpress.Xpf.Core.DataSources.ListSourceDataSourceBase
    {
        public static readonly DependencyProperty QueryableSourceProperty = DependencyProperty.Register("QueryableSource", typeof(IQueryable), typeof(EntityInstantFeedbackDataSource));
        public IQueryable QueryableSource { get => (IQueryable)GetValue(QueryableSourceProperty); set => SetValue(QueryableSourceProperty, value); }
    }
}

namespace DevExpress.Xpf.Core.ServerMode.Native
{
    public class WcfInstantFeedbackDataSourceWrapper
    {
        public WcfInstantFeedbackDataSourceWrapper(Func<object> createSource, Action<object> refresh, Action<object, bool> setAreSourceRowsThreadSafe, Action<object, string> setDefaultSorting, Action<object, string> setKeyExpression, Action<object> subscribeGetSource, Action<object> subscribeDismissSource, Action<object> unsubscribeGetSource, Action<object> unsubscribeDismissSource, Action<object, string> setFixedFilterString) { Source = createSource(); subscribeGetSource(Source); subscribeDismissSource(Source); }
        public object Source { get; }
    }
}

namespace DevExpress.Xpf.ExpressionEditor.Native
{
    public class FieldsPresenterTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
    }

    public class DocumentationControl : Control
    {
        protected virtual void SetSelectedOperator(ItemInfoBase item) { }
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(ItemInfoBase), typeof(DocumentationControl));
        public ItemInfoBase SelectedItem { get => (ItemInfoBase)GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public static readonly DependencyProperty SelectedOperatorInfoProperty = DependencyProperty.Register("SelectedOperatorInfo", typeof(object), typeof(DocumentationControl));
        public object SelectedOperatorInfo { get => GetValue(SelectedOperatorInfoProperty); set => SetValue(SelectedOperatorInfoProperty, value); }
    }

    public class ItemInfoBase
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }
}
