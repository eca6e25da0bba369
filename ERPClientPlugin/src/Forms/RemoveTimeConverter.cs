using System;
using System.Globalization;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP.Forms
{
    /// <summary>
    /// Values are shown unchanged. On write-back a DateTime keeps only its date (the counterpart of
    /// RemoveDateConverter); anything else passes through as is.
    /// </summary>
    public class RemoveTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.Date : value;
        }
    }
}
