/*
 * Binding converter that shows an ERPDataType as its TypeHelpers display name and any other value
 * as its ToString text, with null staying null; converting back always yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Converts a datatype into its display name.
    /// </summary>
    public class DatatypeToDisplayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ERPDataType type)
                return TypeHelpers.GetDisplayName(type);
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
