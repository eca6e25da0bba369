/*
 * Leaves values unchanged on the way to the view. On the way back, DateTime values go through
 * Helper.RemoveDate, and all other values pass through untouched.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class RemoveDateConverter : IValueConverter
    {
        private static DateTime epoch = new DateTime(2000, 1, 1);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
                return value;

            return Helper.RemoveDate((DateTime)value);
        }
    }
}
