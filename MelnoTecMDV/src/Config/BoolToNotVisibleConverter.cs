/*
 * Inverse bool-to-visibility converter for WPF bindings: true collapses the element, and false or
 * null shows it. A non-null value that is not a bool throws InvalidCastException at the cast.
 * ConvertBack always returns null.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace TorroNix.Config {
    public class BoolToNotVisibleConverter : IValueConverter {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            return value != null && ( bool )value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
            return null;
        }
    }
}
