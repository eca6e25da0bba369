/*
 * One-way WPF value converter that turns the bound value into a decimal with
 * System.Convert.ToDecimal, ignoring the culture argument; ConvertBack throws, so only one-way
 * bindings work.
 */
using MelnoTec.Common;
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class DecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDecimal(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
