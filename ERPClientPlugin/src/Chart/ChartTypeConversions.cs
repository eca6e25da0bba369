/*
 * Translates between the plugin's chart enums and the DevExpress chart enums, and gives each chart
 * type a display label. Positions use one axis-neutral ChartPosition value, so callers must pick
 * ToDXHorizontal or ToDXVertical when writing back to DevExpress, while reading uses the FromDX
 * overload chosen by the DevExpress type passed in. Each explicit case maps one to one, so listed
 * values survive a round trip. Each default case sends unlisted values to a fixed fallback, and
 * these fallbacks differ between the two axes and between the two time-unit directions.
 */
using DevExpress.Xpf.Charts;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart {
    /// <summary>
    /// Maps between the plugin's axis-neutral positions and time units and the DevExpress ones.
    /// Near means left or top, and Far means right or bottom.
    /// </summary>
    internal static class ChartTypeConversions {
        /// <summary>
        /// The chart type's name in the type selection.
        /// </summary>
        public static string ToFriendlyName(this ChartType src) {
            // Five chart types have their own label; every other ChartType value, including any
            // not named in a case, gets the default label.
            switch (src) {
                case ChartType.XYDiagram2D_BarSideBySideSeries2D:
                    // Each label literal is passed through MelnoTec.Common.tr._ and its result is
                    // returned, so editing a literal changes what that call receives.
                    return MelnoTec.Common.tr._("Balken");
                case ChartType.XYDiagram2D_BarFullStackedSeries2D:
                    return MelnoTec.Common.tr._("Balken gestapelt (100%)");
                case ChartType.XYDiagram2D_LineSeries2D:
                    return MelnoTec.Common.tr._("Linie");
                case ChartType.XYDiagram2D_AreaSeries2D:
                    return MelnoTec.Common.tr._("Fläche");
                case ChartType.XYDiagram2D_AreaStackedSeries2D:
                    return MelnoTec.Common.tr._("Fläche gestapelt");
                default:
                    return MelnoTec.Common.tr._("Punkte");
            }
        }

        /// <summary>
        /// Reads a DevExpress horizontal position, e.g. Left gives Near and RightOutside gives
        /// FarOutside.
        /// </summary>
        public static ChartPosition FromDX(this HorizontalPosition src) {
            switch (src) {
                case HorizontalPosition.LeftOutside:
                    return ChartPosition.NearOutside;
                case HorizontalPosition.Left:
                    return ChartPosition.Near;
                case HorizontalPosition.Center:
                    // Center maps to Center in both directions and on both axes.
                    return ChartPosition.Center;
                case HorizontalPosition.Right:
                    return ChartPosition.Far;
                case HorizontalPosition.RightOutside:
                    return ChartPosition.FarOutside;
                // Unknown horizontal values fall back to FarOutside.
                default:
                    return ChartPosition.FarOutside;
            }
        }

        /// <summary>
        /// Inverse of the horizontal FromDX: each of the five listed ChartPosition values goes back
        /// to the DevExpress value it came from, e.g. Near gives Left, which reads back as Near.
        /// </summary>
        public static HorizontalPosition ToDXHorizontal(this ChartPosition src) {
            switch (src) {
                case ChartPosition.NearOutside:
                    return HorizontalPosition.LeftOutside;
                case ChartPosition.Near:
                    return HorizontalPosition.Left;
                case ChartPosition.Center:
                    return HorizontalPosition.Center;
                case ChartPosition.Far:
                    return HorizontalPosition.Right;
                case ChartPosition.FarOutside:
                    return HorizontalPosition.RightOutside;
                // Unknown positions fall back to RightOutside, matching the FromDX fallback so a
                // round trip stays stable.
                default:
                    return HorizontalPosition.RightOutside;
            }
        }

        /// <summary>
        /// Same scheme on the vertical axis: Top is Near and Bottom is Far. A ChartPosition read
        /// here must be written back with ToDXVertical, not ToDXHorizontal, or Bottom would come
        /// back as Right.
        /// </summary>
        public static ChartPosition FromDX(this VerticalPosition src)
        {
            switch (src)
            {
                case VerticalPosition.TopOutside:
                    return ChartPosition.NearOutside;
                case VerticalPosition.Top:
                    return ChartPosition.Near;
                case VerticalPosition.Center:
                    return ChartPosition.Center;
                case VerticalPosition.Bottom:
                    return ChartPosition.Far;
                case VerticalPosition.BottomOutside:
                    return ChartPosition.FarOutside;
                // Unknown vertical values fall back to Near, so the vertical default differs from
                // the horizontal one.
                default:
                    return ChartPosition.Near;
            }
        }
        /// <summary>
        /// Maps each of the nine DevExpress time units listed to the plugin unit of the same name.
        /// </summary>
        public static DateTimeMeasureUnit FromDX(this DevExpress.Xpf.Charts.DateTimeMeasureUnit src)
        {
            switch (src)
            {
                case DevExpress.Xpf.Charts.DateTimeMeasureUnit.Day:
                    return DateTimeMeasureUnit.Day;
                case DevExpress.Xpf.Charts.DateTimeMeasureUnit.Hour:
                    return DateTimeMeasureUnit.Hour;
                case DevExpress.Xpf.Charts.DateTimeMeasureUnit.Millisecond:
                    return DateTimeMeasureUnit.Millisecond;
                case DevExpress.Xpf.Charts.DateTimeMeasureUnit.Minute:
                    return DateTimeMeasureUnit.Minute;
                case DevExpress.Xpf.Charts.DateTimeMeasureUnit.Month:
                    return DateTimeMeasureUnit.Month;
                // Quarter and Week exist in both enums and map by name like the rest.
                case DevExpress.Xpf.Charts.DateTimeMeasureUnit.Quarter:
                    return DateTimeMeasureUnit.Quarter;
                case DevExpress.Xpf.Charts.DateTimeMeasureUnit.Second:
                    return DateTimeMeasureUnit.Second;
                case DevExpress.Xpf.Charts.DateTimeMeasureUnit.Week:
                    return DateTimeMeasureUnit.Week;
                case DevExpress.Xpf.Charts.DateTimeMeasureUnit.Year:
                    return DateTimeMeasureUnit.Year;
                // Any DevExpress unit not listed maps to the plugin's Unknwon member.
                default:
                    return DateTimeMeasureUnit.Unknwon;

            }
        }
        /// <summary>
        /// Inverse of the time-unit FromDX for the nine named units, e.g. Week gives Week. Trace of
        /// the fallback: an unlisted DevExpress unit reads as Unknwon and is then written back as
        /// Month, not as the unit it started as.
        /// </summary>
        public static DevExpress.Xpf.Charts.DateTimeMeasureUnit ToDX(this DateTimeMeasureUnit src)
        {
            switch (src)
            {
                case DateTimeMeasureUnit.Day:
                    return DevExpress.Xpf.Charts.DateTimeMeasureUnit.Day;
                case DateTimeMeasureUnit.Hour:
                    return DevExpress.Xpf.Charts.DateTimeMeasureUnit.Hour;
                case DateTimeMeasureUnit.Millisecond:
                    return DevExpress.Xpf.Charts.DateTimeMeasureUnit.Millisecond;
                case DateTimeMeasureUnit.Minute:
                    return DevExpress.Xpf.Charts.DateTimeMeasureUnit.Minute;
                case DateTimeMeasureUnit.Month:
                    return DevExpress.Xpf.Charts.DateTimeMeasureUnit.Month;
                case DateTimeMeasureUnit.Quarter:
                    return DevExpress.Xpf.Charts.DateTimeMeasureUnit.Quarter;
                case DateTimeMeasureUnit.Second:
                    return DevExpress.Xpf.Charts.DateTimeMeasureUnit.Second;
                case DateTimeMeasureUnit.Week:
                    return DevExpress.Xpf.Charts.DateTimeMeasureUnit.Week;
                case DateTimeMeasureUnit.Year:
                    return DevExpress.Xpf.Charts.DateTimeMeasureUnit.Year;
                // Unknwon and any other unlisted unit become Month, so a round trip does not
                // return to Unknwon.
                default:
                    return DevExpress.Xpf.Charts.DateTimeMeasureUnit.Month;
            }
        }

        /// <summary>
        /// Vertical counterpart of ToDXHorizontal: the same ChartPosition names a different
        /// DevExpress value on each axis, e.g. Far gives Bottom here but Right there, and
        /// NearOutside gives TopOutside here but LeftOutside there.
        /// </summary>
        public static VerticalPosition ToDXVertical(this ChartPosition src)
        {
            switch (src)
            {
                case ChartPosition.NearOutside:
                    return VerticalPosition.TopOutside;
                case ChartPosition.Near:
                    return VerticalPosition.Top;
                case ChartPosition.Center:
                    return VerticalPosition.Center;
                case ChartPosition.Far:
                    return VerticalPosition.Bottom;
                case ChartPosition.FarOutside:
                    return VerticalPosition.BottomOutside;
                // Unknown positions fall back to Top, matching the vertical FromDX default of
                // Near.
                default:
                    return VerticalPosition.Top;
            }

        }
    }
}
