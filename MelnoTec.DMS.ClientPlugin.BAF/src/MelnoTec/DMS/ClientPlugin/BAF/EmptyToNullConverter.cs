/*
 * WPF converter that shows an empty string as null and leaves all other values unchanged.
 * Converting back passes the value straight through, so null is not turned back into an empty
 * string.
 */
using System;
using System.Globalization;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    public class EmptyToNullConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str && string.IsNullOrEmpty(str))
                return null;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
