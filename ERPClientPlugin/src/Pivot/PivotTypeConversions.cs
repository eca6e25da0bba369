/*
 * Translates pivot layout settings both ways between the DevExpress WPF pivot grid enums and the
 * plugin's own Pivot model enums, as extension methods. Each setting has a FromDX that reads a
 * DevExpress value and a ToDX (or ToDXColumns/ToDXRows) that produces one, matching members by
 * name through a switch. Values a switch does not list fall back to a fixed default rather than
 * throwing, so an integer cast to one of these enums still converts to a named member. The class
 * holds no state, so the calls can be made in any order.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot
{
    /// <summary>
    /// Being static with this-parameters, these read as value.FromDX() and value.ToDX() at call
    /// sites; internal keeps them to this assembly.
    /// </summary>
    internal static class PivotTypeConversions
    {
        /// <summary>
        /// Maps the four placed areas one to one; any other DevExpress area value becomes
        /// FieldList, so FieldList is the catch-all on the way in.
        /// </summary>
        public static PivotFieldArea FromDX( this DevExpress.Xpf.PivotGrid.FieldArea src )
        {
            switch ( src ) 
            {
                // The switch matches members, not numbers, so the conversion stays correct even if
                // the two enums list their members in a different order.
                case DevExpress.Xpf.PivotGrid.FieldArea.RowArea: return PivotFieldArea.RowArea;
                case DevExpress.Xpf.PivotGrid.FieldArea.ColumnArea: return PivotFieldArea.ColumnArea;
                case DevExpress.Xpf.PivotGrid.FieldArea.FilterArea: return PivotFieldArea.FilterArea;
                case DevExpress.Xpf.PivotGrid.FieldArea.DataArea: return PivotFieldArea.DataArea;
                default: return PivotFieldArea.FieldList;
            };
        }
        /// <summary>
        /// FieldList has no same-named DevExpress case and is sent to FilterArea, so a round trip
        /// changes it: FieldList → ToDX gives FilterArea → FromDX gives FilterArea, not FieldList.
        /// </summary>
        public static DevExpress.Xpf.PivotGrid.FieldArea ToDX( this PivotFieldArea src )
        {
            switch ( src )
            {
                // Changing this target changes where every FieldList field lands when a state is
                // applied to a grid, and FromDX will then report that area instead.
                case PivotFieldArea.FieldList: return DevExpress.Xpf.PivotGrid.FieldArea.FilterArea;
                case PivotFieldArea.RowArea: return DevExpress.Xpf.PivotGrid.FieldArea.RowArea;
                case PivotFieldArea.ColumnArea: return DevExpress.Xpf.PivotGrid.FieldArea.ColumnArea;
                case PivotFieldArea.FilterArea: return DevExpress.Xpf.PivotGrid.FieldArea.FilterArea;
                case PivotFieldArea.DataArea: return DevExpress.Xpf.PivotGrid.FieldArea.DataArea;
                // Unlisted values also go to FilterArea, so an unknown area keeps the field out of
                // the row, column and data areas.
                default: return DevExpress.Xpf.PivotGrid.FieldArea.FilterArea;
            };
        }

        /// <summary>
        /// Copies each of the 26 grouping intervals to the same-named model member; an unlisted
        /// value becomes Default.
        /// </summary>
        public static PivotFieldGroupInterval FromDX( this DevExpress.Xpf.PivotGrid.FieldGroupInterval src )
        {
            switch ( src ) 
            {
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.Default: return PivotFieldGroupInterval.Default;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.Date: return PivotFieldGroupInterval.Date;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateDay: return PivotFieldGroupInterval.DateDay;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateDayOfWeek: return PivotFieldGroupInterval.DateDayOfWeek;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateDayOfYear: return PivotFieldGroupInterval.DateDayOfYear;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateWeekOfMonth: return PivotFieldGroupInterval.DateWeekOfMonth;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateWeekOfYear: return PivotFieldGroupInterval.DateWeekOfYear;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateMonth: return PivotFieldGroupInterval.DateMonth;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateQuarter: return PivotFieldGroupInterval.DateQuarter;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateYear: return PivotFieldGroupInterval.DateYear;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.YearAge: return PivotFieldGroupInterval.YearAge;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.MonthAge: return PivotFieldGroupInterval.MonthAge;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.WeekAge: return PivotFieldGroupInterval.WeekAge;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DayAge: return PivotFieldGroupInterval.DayAge;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.Alphabetical: return PivotFieldGroupInterval.Alphabetical;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.Numeric: return PivotFieldGroupInterval.Numeric;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.Hour: return PivotFieldGroupInterval.Hour;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.Custom: return PivotFieldGroupInterval.Custom;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.Minute: return PivotFieldGroupInterval.Minute;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.Second: return PivotFieldGroupInterval.Second;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateMonthYear: return PivotFieldGroupInterval.DateMonthYear;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateQuarterYear: return PivotFieldGroupInterval.DateQuarterYear;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateHour: return PivotFieldGroupInterval.DateHour;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateHourMinute: return PivotFieldGroupInterval.DateHourMinute;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateHourMinuteSecond: return PivotFieldGroupInterval.DateHourMinuteSecond;
                case DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateWeekYear: return PivotFieldGroupInterval.DateWeekYear;
                // Default is also the first listed case, so after conversion an unknown interval
                // and an explicit Default cannot be told apart.
                default: return PivotFieldGroupInterval.Default;
            };
        }
        /// <summary>
        /// Mirrors the FromDX above with the same 26 names, so any listed interval survives a round
        /// trip unchanged and anything else becomes DevExpress Default. A member added to either
        /// enum needs a case in both methods, or it turns into Default without any error.
        /// </summary>
        public static DevExpress.Xpf.PivotGrid.FieldGroupInterval ToDX( this PivotFieldGroupInterval src )
        {
            switch ( src )
            {
                case PivotFieldGroupInterval.Default: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.Default;
                case PivotFieldGroupInterval.Date: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.Date;
                case PivotFieldGroupInterval.DateDay: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateDay;
                case PivotFieldGroupInterval.DateDayOfWeek: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateDayOfWeek;
                case PivotFieldGroupInterval.DateDayOfYear: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateDayOfYear;
                case PivotFieldGroupInterval.DateWeekOfMonth: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateWeekOfMonth;
                case PivotFieldGroupInterval.DateWeekOfYear: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateWeekOfYear;
                case PivotFieldGroupInterval.DateMonth: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateMonth;
                case PivotFieldGroupInterval.DateQuarter: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateQuarter;
                case PivotFieldGroupInterval.DateYear: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateYear;
                case PivotFieldGroupInterval.YearAge: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.YearAge;
                case PivotFieldGroupInterval.MonthAge: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.MonthAge;
                case PivotFieldGroupInterval.WeekAge: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.WeekAge;
                case PivotFieldGroupInterval.DayAge: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DayAge;
                case PivotFieldGroupInterval.Alphabetical: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.Alphabetical;
                case PivotFieldGroupInterval.Numeric: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.Numeric;
                case PivotFieldGroupInterval.Hour: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.Hour;
                case PivotFieldGroupInterval.Custom: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.Custom;
                case PivotFieldGroupInterval.Minute: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.Minute;
                case PivotFieldGroupInterval.Second: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.Second;
                case PivotFieldGroupInterval.DateMonthYear: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateMonthYear;
                case PivotFieldGroupInterval.DateQuarterYear: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateQuarterYear;
                case PivotFieldGroupInterval.DateHour: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateHour;
                case PivotFieldGroupInterval.DateHourMinute: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateHourMinute;
                case PivotFieldGroupInterval.DateHourMinuteSecond: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateHourMinuteSecond;
                case PivotFieldGroupInterval.DateWeekYear: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.DateWeekYear;
                default: return DevExpress.Xpf.PivotGrid.FieldGroupInterval.Default;
            };
        }

        /// <summary>
        /// Only two orders are mapped; an unlisted value is treated as Ascending.
        /// </summary>
        public static PivotSortOrder FromDX( this DevExpress.Xpf.PivotGrid.FieldSortOrder src )
        { 
            switch ( src ) 
            {
                case DevExpress.Xpf.PivotGrid.FieldSortOrder.Ascending: return PivotSortOrder.Ascending;
                case DevExpress.Xpf.PivotGrid.FieldSortOrder.Descending: return PivotSortOrder.Descending;
                // Reached only for values outside the two named members, such as an integer cast
                // to the enum.
                default: return PivotSortOrder.Ascending;
            };
        }
        /// <summary>
        /// Ascending is the fallback here too, matching FromDX, so an unknown value settles on
        /// Ascending in both directions.
        /// </summary>
        public static DevExpress.Xpf.PivotGrid.FieldSortOrder ToDX( this PivotSortOrder src )
        {
            switch ( src )
            {
                case PivotSortOrder.Ascending: return DevExpress.Xpf.PivotGrid.FieldSortOrder.Ascending;
                case PivotSortOrder.Descending: return DevExpress.Xpf.PivotGrid.FieldSortOrder.Descending;
                default: return DevExpress.Xpf.PivotGrid.FieldSortOrder.Ascending;
            };
        }

        /// <summary>
        /// Maps the 13 summary functions by name; an unlisted value becomes Sum, not Count, so a
        /// field with an unknown summary is totalled.
        /// </summary>
        public static PivotFieldSummaryType FromDX( this DevExpress.Xpf.PivotGrid.FieldSummaryType src )
        { 
            switch ( src ) 
            {
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.Count: return PivotFieldSummaryType.Count;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.Sum: return PivotFieldSummaryType.Sum;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.Min: return PivotFieldSummaryType.Min;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.Max: return PivotFieldSummaryType.Max;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.Average: return PivotFieldSummaryType.Average;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.StdDev: return PivotFieldSummaryType.StdDev;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.StdDevp: return PivotFieldSummaryType.StdDevp;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.Var: return PivotFieldSummaryType.Var;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.Varp: return PivotFieldSummaryType.Varp;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.Custom: return PivotFieldSummaryType.Custom;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.CountDistinct: return PivotFieldSummaryType.CountDistinct;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.Median: return PivotFieldSummaryType.Median;
                case DevExpress.Xpf.PivotGrid.FieldSummaryType.Mode: return PivotFieldSummaryType.Mode;
                default: return PivotFieldSummaryType.Sum;
            };
        }
        /// <summary>
        /// Sends the same 13 names back to DevExpress with Sum as the fallback; Custom crosses as a
        /// bare enum value and carries no calculation with it.
        /// </summary>
        public static DevExpress.Xpf.PivotGrid.FieldSummaryType ToDX( this PivotFieldSummaryType src )
        {
            switch ( src )
            {
                case PivotFieldSummaryType.Count: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Count;
                case PivotFieldSummaryType.Sum: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Sum;
                case PivotFieldSummaryType.Min: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Min;
                case PivotFieldSummaryType.Max: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Max;
                case PivotFieldSummaryType.Average: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Average;
                case PivotFieldSummaryType.StdDev: return DevExpress.Xpf.PivotGrid.FieldSummaryType.StdDev;
                case PivotFieldSummaryType.StdDevp: return DevExpress.Xpf.PivotGrid.FieldSummaryType.StdDevp;
                case PivotFieldSummaryType.Var: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Var;
                case PivotFieldSummaryType.Varp: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Varp;
                case PivotFieldSummaryType.Custom: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Custom;
                case PivotFieldSummaryType.CountDistinct: return DevExpress.Xpf.PivotGrid.FieldSummaryType.CountDistinct;
                case PivotFieldSummaryType.Median: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Median;
                case PivotFieldSummaryType.Mode: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Mode;
                // Matches the FromDX fallback, so an unknown summary settles on Sum after a round
                // trip.
                default: return DevExpress.Xpf.PivotGrid.FieldSummaryType.Sum;
            };
        }

        /// <summary>
        /// Column totals distinguish only Near and Far here; an unlisted value becomes Far.
        /// </summary>
        public static PivotTotalsLocation FromDX( this DevExpress.Xpf.PivotGrid.FieldColumnTotalsLocation src )
        {
            switch ( src )
            {
                case DevExpress.Xpf.PivotGrid.FieldColumnTotalsLocation.Near: return PivotTotalsLocation.Near;
                case DevExpress.Xpf.PivotGrid.FieldColumnTotalsLocation.Far: return PivotTotalsLocation.Far;
                // Far is the fallback in all four totals conversions.
                default: return PivotTotalsLocation.Far;
            };
        }
        /// <summary>
        /// Needs its own name because ToDXRows takes the same PivotTotalsLocation source, and C#
        /// cannot overload by return type alone. Tree is not listed, so it falls to the default: a
        /// location of Tree applied to columns becomes Far.
        /// </summary>
        public static DevExpress.Xpf.PivotGrid.FieldColumnTotalsLocation ToDXColumns( this PivotTotalsLocation src )
        {
            switch ( src )
            {
                case PivotTotalsLocation.Near: return DevExpress.Xpf.PivotGrid.FieldColumnTotalsLocation.Near;
                case PivotTotalsLocation.Far: return DevExpress.Xpf.PivotGrid.FieldColumnTotalsLocation.Far;
                default: return DevExpress.Xpf.PivotGrid.FieldColumnTotalsLocation.Far;
            }
        }
        /// <summary>
        /// FromDX overload chosen by the row-totals source type; unlike the column version it keeps
        /// Tree, and unlisted values become Far.
        /// </summary>
        public static PivotTotalsLocation FromDX( this DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation src )
        {
            switch ( src )
            {
                case DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation.Near: return PivotTotalsLocation.Near;
                case DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation.Far: return PivotTotalsLocation.Far;
                case DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation.Tree: return PivotTotalsLocation.Tree;
                default: return PivotTotalsLocation.Far;
            };
        }
        /// <summary>
        /// Rows accept all three model locations, so Near, Far and Tree round-trip unchanged; only
        /// an unlisted value falls back to Far.
        /// </summary>
        public static DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation ToDXRows( this PivotTotalsLocation src )
        {
            switch ( src )
            {
                case PivotTotalsLocation.Near: return DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation.Near;
                case PivotTotalsLocation.Far: return DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation.Far;
                case PivotTotalsLocation.Tree: return DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation.Tree;
                default: return DevExpress.Xpf.PivotGrid.FieldRowTotalsLocation.Far;
            }
        }
    }
}
