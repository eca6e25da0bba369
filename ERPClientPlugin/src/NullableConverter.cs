/*
 * Binding converter that replaces a null source value with a new instance of the target type and
 * passes every other value through unchanged, in both directions.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class NullableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
               // For a value type this gives its default, such as 0 for int. A reference type
               // without a public parameterless constructor throws here.
               return Activator.CreateInstance(targetType);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
