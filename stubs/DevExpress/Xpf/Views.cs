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
using DevExpress.Data.Filtering;

namespace DevExpress.Xpf.PivotGrid
{
    public enum FieldColumnTotalsLocation { Far, Near }

    public enum FieldRowTotalsLocation { Far, Near, Tree }

    public enum FieldSortOrder { Ascending, Descending }

    public class PivotCellEventArgs : EventArgs
    {
    }

    public class SortByCondition
    {
    }

    public class PivotGridControl : Control
    {
    }

    public class PivotGridField : FrameworkContentElement
    {
    }

    public enum FieldArea { RowArea, ColumnArea, FilterArea, DataArea }

    public enum FieldGroupInterval { Default, Date, DateDay, DateDayOfWeek, DateDayOfYear, DateWeekOfMonth, DateWeekOfYear, DateMonth, DateQuarter, DateYear, YearAge, MonthAge, WeekAge, DayAge, Alphabetical, Numeric, Hour, Minute, Second, DateMonthYear, DateQuarterYear, DateHour, DateHourMinute, DateHourMinuteSecond, Custom }

    public enum FieldSummaryType { Count, Sum, Min, Max, Average, StdDev, StdDevp, Var, Varp, Custom, CountDistinct, Median, Mode }

    public class PivotGridCsvExportOptions
    {
    }

    public class PivotGridXlsxExportOptions
    {
    }

    public class PivotFieldEventArgs : EventArgs
    {
    }

    public class DataAreaElement
    {
    }
}

namespace DevExpress.Xpf.PivotGrid.Internal
{
    public class PivotGridWpfData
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
    public class PivotChartDataSource
    {
    }
}

namespace DevExpress.XtraPivotGrid.Data
{
    public class PivotGridData
    {
    }

    public interface IColumn
    {
    }
}

namespace DevExpress.XtraPivotGrid.Localization
{
    public class PivotGridLocalizer
    {
    }

    public class PivotGridResLocalizer : PivotGridLocalizer
    {
    }

    public enum PivotGridStringId { GrandTotal, Total }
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
    }
}

namespace DevExpress.PivotGrid.QueryMode
{
    public class QueryMember
    {
    }

    public class QueryMetadata<TColumn>
    {
    }

    public class QueryDataSource<TColumn>
    {
    }

    public class QueryDataSourceModel<TColumn>
    {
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

    public class ServerModeDataSource
    {
    }

    public class ServerModeDrillDownQueryCriteria
    {
    }

    public class CriteriaColumn
    {
    }

    public class PivotState
    {
    }
}

namespace DevExpress.PivotGrid.ServerMode.Queryable
{
    public interface ICustomFunctionExpandableToSimple
    {
    }

    public class QueryableQueryExecutor
    {
    }

    public static class EntityCriteriaHelper
    {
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
    public enum DateTimeMeasureUnit { Millisecond, Second, Minute, Hour, Day, Week, Month, Quarter, Year }

    public class ChartControl : Control
    {
        public void ExportToImage(string filePath, DevExpress.XtraPrinting.ImageExportOptions options) { }
        public void ExportToPdf(string filePath) { }
    }

    public enum HorizontalPosition { LeftOutside, Left, Center, Right, RightOutside }

    public enum VerticalPosition { TopOutside, Top, Center, Bottom, BottomOutside }
}

namespace DevExpress.Xpf.Scheduling
{
    public class DataSource : DependencyObject
    {
    }

    public class SchedulerControl : Control
    {
    }

    public class AppointmentItem
    {
    }

    public class AppointmentMappings
    {
    }

    public class AppointmentLabelMappings
    {
    }

    public class AppointmentWindowShowingEventArgs : EventArgs
    {
    }

    public delegate void AppointmentWindowShowingEventHandler(object sender, AppointmentWindowShowingEventArgs e);

    public class CustomAppointmentBackgroundEventArgs : EventArgs
    {
    }

    public delegate void CustomAppointmentBackgroundEventHandler(object sender, CustomAppointmentBackgroundEventArgs e);

    public class GotoDateWindowShowingEventArgs : EventArgs
    {
    }

    public delegate void GotoDateWindowShowingEventHandler(object sender, GotoDateWindowShowingEventArgs e);

    public class PopupMenuShowingEventArgs : EventArgs
    {
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class VisibleIntervalsChangedEventArgs : EventArgs
    {
    }

    public delegate void VisibleIntervalsChangedEventHandler(object sender, VisibleIntervalsChangedEventArgs e);

    public enum ContextMenuType { CellContextMenu, AppointmentContextMenu }

    public struct TimeSpanRange
    {
    }
}

namespace DevExpress.Xpf.Scheduling.Common
{
    public class SchedulerLocalizer
    {
    }

    public enum SchedulerStringId { Caption_Appointment }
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

    public class Appointment
    {
    }

    public class AppointmentBaseCollection : List<Appointment>
    {
    }

    public class SchedulerStorage
    {
    }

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
    public class MapControl : Control
    {
    }

    public struct GeoPoint
    {
    }
}

namespace DevExpress.Xpf.Core.ConditionalFormatting
{
    public class Format : DependencyObject
    {
    }

    public class ColorScaleFormat
    {
    }

    public class DataBarFormat
    {
    }

    public class IconSetFormat
    {
    }

    public class IconSetElement
    {
    }

    public class IconSetElementCollection : List<IconSetElement>
    {
    }

    public enum ConditionalFormattingValueType { Number, Percent, Auto }

    public enum ThresholdComparisonType { Greater, GreaterOrEqual }

    public class CustomAppearanceEventArgs : EventArgs
    {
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
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(ListSourceDataSourceBase));
        public object Data { get => (object)GetValue(DataProperty); set => SetValue(DataProperty, value); }
    }
}

namespace DevExpress.Xpf.Core.ServerMode
{
    public class ODataInstantFeedbackDataSource : DevExpress.Xpf.Core.DataSources.ListSourceDataSourceBase
    {
    }

    public class WcfInstantFeedbackDataSource : DevExpress.Xpf.Core.DataSources.ListSourceDataSourceBase
    {
    }

    public class EntityInstantFeedbackDataSource : DevExpress.Xpf.Core.DataSources.ListSourceDataSourceBase
    {
    }

    public class GetSourceEventArgs : EventArgs
    {
        public object QueryableSource { get; set; }
        public object Tag { get; set; }
        public string KeyExpression { get; set; }
        public DevExpress.Data.ODataLinq.ODataServerModeExtender Extender { get; } = new DevExpress.Data.ODataLinq.ODataServerModeExtender();
        public bool AreSourceRowsThreadSafe { get; set; }
    }
}

namespace DevExpress.Xpf.Core.ServerMode.Native
{
    public class WcfInstantFeedbackDataSourceWrapper
    {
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
    }

    public class ItemInfoBase
    {
    }
}
