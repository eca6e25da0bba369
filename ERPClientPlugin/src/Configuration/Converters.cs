/*
 * WPF value converters for bindings in the configuration views. One converter tests whether an
 * item is an ApplicationConfigParameter. The others coerce values to int, double or DateTime,
 * return null when the conversion fails, and pass values back unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    internal class IsParameterConverter : IValueConverter
    {
        public IsParameterConverter()
        {
        }

        /// <summary>
        /// When true, Convert returns Visible or Collapsed instead of a bool.
        /// </summary>
        public bool ReturnVisibility { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isParam = value is ApplicationConfigParameter;
            if (ReturnVisibility)
            {
                return isParam ? Visibility.Visible : Visibility.Collapsed; 
            }
            return isParam;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A one-way converter; writing back always yields null.
            return null;
        }
    }

    internal class IntConverter : IValueConverter
    {
        public IntConverter()
        {
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    // Convert.ToInt32 rounds fractional values, so 2.5 becomes 2 and 3.5 becomes
                    // 4. Text that cannot be parsed and values that overflow are caught below and
                    // give null.
                    return System.Convert.ToInt32(value);
                }
            }
            catch { }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value goes back to the source as typed, without conversion.
            return value;
        }
    }

    internal class DoubleConverter : IValueConverter
    {
        public DoubleConverter()
        {
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    return System.Convert.ToDouble(value);
                }
            }
            catch { }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    internal class DateTimeConverter : IValueConverter
    {
        public DateTimeConverter()
        {
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    // An unboxing cast: only a boxed DateTime succeeds. A string or any other type
                    // throws, which is caught and gives null.
                    return (DateTime)value;
                }
            }
            catch { }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
