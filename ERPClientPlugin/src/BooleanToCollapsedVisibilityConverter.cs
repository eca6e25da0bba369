/*
 * Converts a bool to Visibility, Visible or Collapsed, for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP {
    public class BooleanToCollapsedVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Any non-null parameter inverts the input, so true with a parameter gives Collapsed.
            var boolValue = (parameter == null ? (bool)value : !(bool)value);

            return boolValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
