/*
 * One-way WPF converter that yields true only for a string with at least one non-whitespace
 * character. Null values, non-strings and blank text give false, and ConvertBack hands the value
 * back unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorroNix
{
    public class EmptyTextConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (text != null)
                text = text.Trim();
            return !string.IsNullOrEmpty(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion IValueConverter Members
    }
}
