/*
 * Turns a bound value into a short date string for one-way WPF bindings, parsing values that are
 * not DateTime from their text first.
 */
using System;
using System.Windows.Data;

namespace TorroNix
{
    /// <summary>
    /// Convert a date to a date string
    /// </summary>
    internal class DisplayDateConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Null gives null. Any other non-DateTime value is parsed from ToString() with the binding
        /// culture, with surrounding whitespace allowed, and today's date is shown if parsing
        /// fails. The "d" pattern is applied with the current thread culture, since culture is not
        /// passed to ToString.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            DateTime date;

            if (value.GetType() == typeof(DateTime))
            {
                date = (DateTime)value;
            }
            else
            {
                try
                {
                    if (!DateTime.TryParse(value.ToString(), culture, System.Globalization.DateTimeStyles.AllowWhiteSpaces,
                                           out date))
                    {
                        date = DateTime.Now.Date;
                    }
                }
                catch
                {
                    date = DateTime.Now.Date;
                }
            }

            return date.ToString("d");
        }

        /// <summary>
        /// One-way only: edited text is never turned back into a date.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
