/*
 * Converts a bound value for WPF bindings: non-null with a non-empty ToString() gives
 * Visibility.Visible, and anything else gives Collapsed. ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TorroNix.Config
{
    public class StringToVisibilityConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value != null &&
                   !string.IsNullOrEmpty(value.ToString())
                       ? Visibility.Visible
                       : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion Public Methods
    }
}
