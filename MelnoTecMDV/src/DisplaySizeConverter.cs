/*
 * Shows a byte count held as a long in whole kilobytes for bindings.
 */
using System;
using System.Windows.Data;

namespace TorroNix
{
    public class DisplaySizeConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed long is formatted, and negatives or other types give an empty string;
        /// otherwise the size is divided by 1024 and rounded up, so 1 gives "1 KB", 1025 gives "2
        /// KB" and 0 gives "0 KB".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is long)
            {
                long v = (long)value;

                if (v < 0)
                    return string.Empty;

                return string.Format("{0:0} KB", Math.Ceiling((double)v / 1024));
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
