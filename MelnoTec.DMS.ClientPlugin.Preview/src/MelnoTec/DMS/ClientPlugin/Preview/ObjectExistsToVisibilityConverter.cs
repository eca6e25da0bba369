using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.Preview
{
    /// <summary>
    /// Converts the presence of an object into a visibility state.
    /// </summary>
    public class ObjectExistsToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Allows the reversal of the standard conversion behaviour.
        /// </summary>
        public bool Inverse { get; set; }

        /// <summary>
        /// When the element should be made invisible, indicates what type of invisibility should be used.
        /// </summary>
        public bool HiddenInsteadOfCollapsed { get; set; } = true;

        /// <summary>
        /// Converts whether a value is set into a corresponding Visibility value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Inverse shows the element only when the value is null; the hidden state keeps its
            // layout space unless HiddenInsteadOfCollapsed is false.
            if (Inverse)
            {
                return value == null
                       ? Visibility.Visible
                       : HiddenInsteadOfCollapsed
                       ? Visibility.Hidden
                       : Visibility.Collapsed;
            }
            else
            {
                return value != null
                       ? Visibility.Visible
                       : HiddenInsteadOfCollapsed
                       ? Visibility.Hidden
                       : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Since this method isn't needed, it simply returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
