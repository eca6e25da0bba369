/*
 * Binding converter that yields true for any non-null value and false for null; it converts only
 * toward the target and throws NotSupportedException when asked to convert back.
 */
using System.Globalization;
using System.Windows.Data;
using System;

namespace TorroNix
{
    class NullToBoolConverter : IValueConverter
    {
        public NullToBoolConverter()
        {

        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
