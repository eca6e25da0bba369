/*
 * Converts a value to Visibility by whether it is null, optionally inverted, hiding or collapsing
 * the element when it is not shown.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MelnoTec.Common.WPF
{
    public class ObjectExistsToVisibilityConverter : IValueConverter
    {

        bool inverse = false;
        public bool Inverse
        {
            get { return inverse; }
            set { inverse = value; }
        }

        /// <summary>
        /// Defaults to Hidden, which keeps the layout space; set to false to use Collapsed.
        /// </summary>
        bool hidden = true;
        public bool HiddenInsteadOfCollapsed
        {
            get { return hidden; }
            set { hidden = value; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Without Inverse, non-null gives Visible and null gives Hidden or Collapsed. With
            // Inverse, null gives Visible and non-null gives Hidden or Collapsed.
            if (Inverse)
                return value == null
                    ? Visibility.Visible
                    : HiddenInsteadOfCollapsed
                        ? Visibility.Hidden
                        : Visibility.Collapsed;
            else
                return value != null
                    ? Visibility.Visible
                    : HiddenInsteadOfCollapsed
                        ? Visibility.Hidden
                        : Visibility.Collapsed;
        }

        /// <summary>
        /// No value is produced back; this always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
