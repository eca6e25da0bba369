/*
 * Declares the pivot settings' five enums: field area, sort order, totals location, summary type
 * and group interval.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
    /// <summary>
    /// The pivot settings' own copies of the pivot grid's enums (stored in the view configuration;
    /// PivotTypeConversions converts them to and from the grid's).
    /// </summary>
    public enum PivotFieldArea
    {
        /// <summary>
        /// None is 0, so an unset PivotFieldArea reads as None; members number from 0 in
        /// declaration order, so inserting one shifts every later value.
        /// </summary>
        None,
        FieldList,
        RowArea,
        ColumnArea,
        FilterArea,
        DataArea,
    }

    public enum PivotSortOrder
    {
        Ascending,
        Descending,
    }

    public enum PivotTotalsLocation
    {
        Near,
        Far,
        Tree,
    }

    public enum PivotFieldSummaryType
    {
        /// <summary>
        /// Count is 0 and thus the default summary type.
        /// </summary>
        Count,
        Sum,
        Min,
        Max,
        Average,
        StdDev,
        StdDevp,
        Var,
        Varp,
        Custom,
        CountDistinct,
        Median,
        Mode,
    }

    public enum PivotFieldGroupInterval
    {
        /// <summary>
        /// Default is 0, the value of an unassigned group interval.
        /// </summary>
        Default,
        Date,
        DateDay,
        DateDayOfWeek,
        DateDayOfYear,
        DateWeekOfMonth,
        DateWeekOfYear,
        DateMonth,
        DateQuarter,
        DateYear,
        YearAge,
        MonthAge,
        WeekAge,
        DayAge,
        Alphabetical,
        Numeric,
        Hour,
        Minute,
        Second,
        DateMonthYear,
        DateQuarterYear,
        DateHour,
        DateHourMinute,
        DateHourMinuteSecond,
        DateWeekYear,
        Custom,
    }
}
