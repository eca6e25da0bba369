/*
 * WPF binding converter that renders a TimeSpan as a count of one unit: weeks, days, hours,
 * minutes or seconds. Non-TimeSpan input gives null. Smaller units are dropped, so 1 day 5 hours
 * shows as one day.
 */
using MelnoTec.Common;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorroNix
{
    public class TimeSpanToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            string Result;
            // Only an exact TimeSpan is converted; null or any other type yields null.
            if (value == null || value.GetType() != typeof(TimeSpan))
                return null;
            TimeSpan tValue = (TimeSpan)value;
            // Checks Days, Hours and Minutes in turn; anything under a minute, including zero,
            // ends in the seconds branch.
            if (tValue.Days > 0)
            {
                // Whole weeks are used only when the day count divides by 7: 14 days gives count 2
                // with the week patterns, while 10 days stays 10 with the day patterns. tr.P_ gets
                // the singular and plural pattern, the count and the value to insert.
                if ((tValue.Days % 7) == 0)
                    Result = tr.P_("{0} Woche", "{0} Wochen", tValue.Days / 7, tValue.Days / 7);
                else
                    Result = tr.P_("{0} Tag", "{0} Tage", tValue.Days, tValue.Days);
            }
            else if (tValue.Hours > 0)
                Result = tr.P_("{0} Stunde", "{0} Stunden", tValue.Hours, tValue.Hours);
            else if (tValue.Minutes > 0)
                Result = tr.P_("{0} Minute", "{0} Minuten", tValue.Minutes, tValue.Minutes);
            else
                Result = tr.P_("{0} Sekunde", "{0} Sekunden", tValue.Seconds, tValue.Seconds);

            return Result;
        }

        /// <summary>
        /// One-way only: converting back always gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
