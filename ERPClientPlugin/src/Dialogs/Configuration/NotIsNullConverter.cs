/*
 * Binding converter that yields true for any non-null value and false for null; ConvertBack
 * returns null, so it suits one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Configuration
{
    public class NotIsNullConverter : IValueConverter
    {
        public NotIsNullConverter()
        {}

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
