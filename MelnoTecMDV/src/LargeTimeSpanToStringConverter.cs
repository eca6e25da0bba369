/*
 * Formats a TimeSpan as one amount in the largest unit, from years down to minutes, that comes to
 * at least one. Each amount is rounded to one decimal before it is compared.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using MelnoTec.Common;

namespace TorroNix
{
    public class LargeTimeSpanToStringConverter : IValueConverter
    {
        public LargeTimeSpanToStringConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-TimeSpan value gives null.
            if (value?.GetType() != typeof(TimeSpan))
                return null;

            TimeSpan ts = (TimeSpan)value;

            double days = ts.TotalDays;

            // 365.2425 days is the mean Gregorian year, and 30.436875 is a twelfth of it. For 45
            // days, years round to 0.1 and months 1.478 round to 1.5, giving "1.5 months".
            double years = Math.Round(days / 365.2425, 1);
            double months = Math.Round(days / 30.436875, 1);
            double d = Math.Round(days, 1);
            double h = Math.Round(days * 24, 1);
            double m = Math.Round(days * 24 * 60, 1);

            if (years > 1) 
                return tr._("{0:0.#} years", years);
            if (years == 1) 
                return tr._("{0:0.#} year", years);

            if (months > 1)
                return tr._("{0:0.#} months", months);
            if (months == 1)
                return tr._("{0:0.#} month", months);

            if (d > 1)
                return tr._("{0:0.#} days", d);
            // Because rounding comes first, 0.96 days counts as "1 day".
            if (d == 1)
                return tr._("{0:0.#} day", d);

            if (h > 1)
                return tr._("{0:0.#} hours", h);
            if (h == 1)
                return tr._("{0:0.#} hour", h);

            if (m == 1)
                return tr._("{0:0.#} minute", m);

            // Spans under a minute, zero and negative spans all end here; 30 seconds gives "0.5
            // minutes".
            return tr._("{0:0.#} minutes", m);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Works one way only; converting back throws.
            throw new NotSupportedException();
        }
    }
}
