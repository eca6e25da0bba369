/*
 * Converts a colour string from a binding into a brush via WPF's BrushConverter, reusing one
 * converter per instance.
 */
using MelnoTec.Common;
using System;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class StringToBrushConverter : IValueConverter
    {
        private System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
                return null;
            // Text that cannot be parsed is logged and gives null, the same result as null or
            // empty input.
            try
            {
                return converter.ConvertFromString(value.ToString());
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the value unchanged, so a brush is not turned back into a string.
            return value;
        }
    }
}
