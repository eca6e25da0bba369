/*
 * One-way WPF converter that tells whether an enum value has the flag named in the converter
 * parameter, for example to drive a check box.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP.Converters
{
    public class EnumFlagConverter : IValueConverter
    {
        public EnumFlagConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var @enum = value as Enum;
            // The parameter is parsed as a member name or a number of the value's own enum type. A
            // null value or an unknown name throws instead of returning false.
            var parsedValue = (Enum)Enum.Parse(value.GetType(), parameter?.ToString());
            return @enum.HasFlag(parsedValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported. Converting back always throws.
            throw new System.NotImplementedException();
        }
    }
}
