/*
 * Binding converter that yields true for any non-null value and false for null. It works one way
 * only, as ConvertBack always returns null.
 */
using System;
using System.Windows.Data;

namespace MelnoTec.SME.GUI
{
    public class ObjectExistsToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
