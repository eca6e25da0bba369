/*
 * Binding converter that turns the presence of a value into a Visibility. A non-null value gives
 * Visible, or a null value does when Inverse is set. Otherwise the result is Hidden by default, or
 * Collapsed when HiddenInsteadOfCollapsed is false. Converting back yields null.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System;

namespace TorroNix
{
    public class ObjectExistsToVisibilityConverter : IValueConverter
    {
        public bool HiddenInsteadOfCollapsed { get; set; } = true;

        public ObjectExistsToVisibilityConverter()
        {

        }

        public bool Inverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Inverse)
            {
                return value == null ? Visibility.Visible : (HiddenInsteadOfCollapsed ? Visibility.Hidden : Visibility.Collapsed);
            }
            else
            {
                return value != null ? Visibility.Visible : (HiddenInsteadOfCollapsed ? Visibility.Hidden : Visibility.Collapsed);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
