/*
 * Two-way converter between the plugin's chart enums and their DevExpress counterparts. Convert
 * and ConvertBack share a single dispatch, so the direction is chosen by the runtime type of the
 * value and the requested target type, not by which method was called. ChartPosition maps to
 * either HorizontalPosition or VerticalPosition depending on the target, and both map back. The
 * work itself is done by ChartTypeConversions.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DevExpress.Xpf.Charts;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart {
    public class ChartEnumsConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return Converter(value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return Converter(value, targetType);
        }
        /// <summary>
        /// Checks each source and target pair in turn and returns on the first match; a
        /// ChartPosition asked for HorizontalPosition never reaches the vertical check.
        /// </summary>
        private object Converter(object value, Type targetType) {
            
            if (value is ChartPosition)
            {
                ChartPosition src = (ChartPosition)value;

                if (targetType == typeof(HorizontalPosition))
                {
                    return ChartTypeConversions.ToDXHorizontal(src);
                }
            }

            if (value is HorizontalPosition)
            {
                HorizontalPosition src = (HorizontalPosition)value;

                if (targetType == typeof(ChartPosition))
                {
                    return ChartTypeConversions.FromDX(src);
                }
            }

            // The same ChartPosition source converts to VerticalPosition when the binding target
            // asks for it.
            if (value is ChartPosition)
            {
                ChartPosition src = (ChartPosition)value;

                if (targetType == typeof(VerticalPosition))
                {
                    return ChartTypeConversions.ToDXVertical(src);
                }
            }

            if (value is VerticalPosition)
            {
                VerticalPosition src = (VerticalPosition)value;

                if (targetType == typeof(ChartPosition))
                {
                    return ChartTypeConversions.FromDX(src);
                }
            }

            // The unqualified DateTimeMeasureUnit is a different type from the fully qualified
            // DevExpress one tested below, so this pair converts in both directions.
            if (value is DateTimeMeasureUnit)
            {
                DateTimeMeasureUnit src = (DateTimeMeasureUnit)value;

                if (targetType == typeof(DevExpress.Xpf.Charts.DateTimeMeasureUnit))
                {
                    return ChartTypeConversions.ToDX(src);
                }
            }

            if (value is DevExpress.Xpf.Charts.DateTimeMeasureUnit)
            {
                DevExpress.Xpf.Charts.DateTimeMeasureUnit src = (DevExpress.Xpf.Charts.DateTimeMeasureUnit)value;

                if (targetType == typeof(DateTimeMeasureUnit))
                {
                    return ChartTypeConversions.FromDX(src);
                }
            }
            // Any other pair, including a null value or a mismatched target, throws
            // InvalidOperationException.
            throw new InvalidOperationException();
        }
    }
}
