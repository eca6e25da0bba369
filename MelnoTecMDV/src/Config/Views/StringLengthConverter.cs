/*
 * One-way binding converter that maps a string to a visibility: Visible when it has at least one
 * character, Collapsed otherwise.
 */
using System.Windows;
using System;
using System.Windows.Data;

namespace TorroNix.Config.Views
{
    internal class StringLengthConverter : IValueConverter
    {
        public object Convert(object value, Type? targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            string? stringValue = value as string;
            // Null, non-string values and the empty string all give Collapsed, while a
            // whitespace-only string still counts as non-empty.
            if (stringValue is not null && !String.IsNullOrEmpty(stringValue))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type? targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
