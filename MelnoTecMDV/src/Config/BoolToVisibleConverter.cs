/*
 * Bool-to-visibility converter for WPF bindings: true shows the element, and false or null
 * collapses it. A non-null value that is not a bool throws InvalidCastException at the cast.
 * ConvertBack always returns null.
 */
using TorroNix;
using System;
using System.Windows.Data;
using System.Windows;
namespace TorroNix.Config {
    public class BoolToVisibleConverter : IValueConverter {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            return value != null && ( bool )value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            return null;
        }
    }
}
