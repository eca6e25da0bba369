/*
 * One-way WPF converter that turns the bound value into a decimal using System.Convert.ToDecimal.
 * A null value gives 0, and a non-convertible value throws.
 */
using System;
using System.Globalization;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    public class DecimalConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDecimal(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
