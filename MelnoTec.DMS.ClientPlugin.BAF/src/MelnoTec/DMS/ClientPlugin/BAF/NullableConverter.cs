/*
 * Binding converter that replaces a null source value with a default instance of the target type,
 * such as false for bool or 0 for int; other values, and every value passed back, go through
 * unchanged.
 */
using System;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.BAF;

public class NullableConverter
    : System.Windows.Data.IValueConverter
{
    public NullableConverter()
    { }

    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null)
        {
            return Activator.CreateInstance(targetType);
        }
            
        return value;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return value;
    }
}
