/*
 * Binds strings in the exact "yyyy-MM-dd" form to DateTime values and back, giving null for
 * anything else.
 */
using System;
using System.Windows.Data;



namespace MelnoTec.DMS.ClientPlugin.BAF
{
    public class StringToDateConverter : IValueConverter
    {
        public StringToDateConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string strValue)
            {
                // The parse is exact and culture-invariant: a single-digit month or day, or any
                // time part, fails and yields null.
                if (DateTime.TryParseExact(strValue, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out DateTime dateValue))
                    return dateValue;

                return null;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DateTime dateValue)
                return dateValue.ToString("yyyy-MM-dd");

            return null;
        }
    }
}
