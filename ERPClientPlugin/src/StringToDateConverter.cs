/*
 * Converts between eight-digit date strings, year then month then day, and DateTime values for WPF
 * bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class StringToDateConverter : IValueConverter
    {
        public StringToDateConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                DateTime result;
                // Parsing is exact under the invariant culture with no styles, so separators,
                // spaces or extra characters give null.
                if (!DateTime.TryParseExact((string)value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                    return null;
                else
                    return result;
            }
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                // Writes the same eight-digit pattern; the time of day is dropped.
                return ((DateTime)value).ToString("yyyyMMdd");
            }
            else
                return null;
        }
    }
}
