/*
 * Converts a value to true when it is a string with at least one non-whitespace character,
 * optionally inverted.
 */
using System;
using System.Windows.Data;

namespace MelnoTec.Common.WPF
{
    public class StringHasContentToBooleanConverter : IValueConverter
    {
        bool inverse = false;
        public bool Inverse
        {
            get { return inverse; }
            set { inverse = value; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool hasContent = false;

            string txtvalue = value as string;
            // Non-strings, null, "" and "  " all count as no content. For example, "  " gives
            // false, or true with Inverse.
            if (txtvalue != null && !string.IsNullOrWhiteSpace(txtvalue))
                hasContent = true;

            hasContent = Inverse ? !hasContent : hasContent;

            return hasContent;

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
