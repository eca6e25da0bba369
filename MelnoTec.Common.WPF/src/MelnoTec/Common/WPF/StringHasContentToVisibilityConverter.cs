/*
 * Converts a string to Visibility by whether it has non-whitespace content, optionally inverted,
 * hiding or collapsing the element when it is not shown.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MelnoTec.Common.WPF
{
    public class StringHasContentToVisibilityConverter : IValueConverter
    {
        bool inverse = false;
        public bool Inverse
        {
            get { return inverse; }
            set { inverse = value; }
        }

        bool hidden = true;
        public bool HiddenInsteadOfCollapsed
        {
            get { return hidden; }
            set { hidden = value; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool hasContent = false;

            // Non-strings, null and whitespace-only strings all count as empty.
            string txtvalue = value as string;
            if (txtvalue != null && !string.IsNullOrWhiteSpace(txtvalue))
                hasContent = true;

            hasContent = Inverse ? !hasContent : hasContent;

            // "abc" gives Visible. With Inverse set, "abc" gives Hidden, or Collapsed when
            // HiddenInsteadOfCollapsed is false.
            return hasContent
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
