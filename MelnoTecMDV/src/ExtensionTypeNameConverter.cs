/*
 * One-way WPF converter that turns a file extension string into its type name through
 * FileTypeNames.GetNameForExtension. Null and any value whose exact type is not string give null,
 * and ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using MelnoTec.Common;

namespace TorroNix
{
    public class ExtensionTypeNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value?.GetType() != typeof(string))
                return null;
            return FileTypeNames.GetNameForExtension(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
