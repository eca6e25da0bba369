/*
 * One-way WPF binding converter that turns whether a string is empty into a Visibility.
 */
using System;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class StringNullOrEmptyToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public bool Inverse { get; set; }

        public bool HiddenInsteadOfCollapsed { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not strings count as empty. Through the XOR, empty input without
            // Inverse, or non-empty input with Inverse, gives Hidden or Collapsed; otherwise the
            // result is Visible.
            return string.IsNullOrEmpty(value as string) ^ Inverse ? HiddenInsteadOfCollapsed ? Visibility.Hidden : Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
