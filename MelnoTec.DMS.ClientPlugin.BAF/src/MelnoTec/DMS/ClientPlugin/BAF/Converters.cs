/*
 * WPF binding converters that turn booleans into a header position, a visibility or DevExpress
 * grid panel modes, plus a multi-value AND. All are one-way: every ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    public class BoolToHeaderLocationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any non-bool value give None, the same as false.
            if (!(value is bool)) return HeaderLocation.None;

            return (bool)value ? HeaderLocation.Top : HeaderLocation.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BooleanAndConverter : IMultiValueConverter
    {
        private object _trueObj;
        private object _falseObj;
        public BooleanAndConverter(object trueObj, object falseObj)
        {
            TrueObj = trueObj;
            FalseObj = falseObj;
        }

        /// <summary>
        /// The default constructor makes the converter return the boxed booleans true and false.
        /// </summary>
        public BooleanAndConverter() : this(true, false) { }

        public object TrueObj { get => _trueObj; set => _trueObj = value; }
        public object FalseObj { get => _falseObj; set => _falseObj = value; }

        /// <summary>
        /// Any bool false among the values returns FalseObj; values that are not bool are ignored,
        /// so an empty array or one holding no bools returns TrueObj.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var value in values)
            {
                if (value is bool bValue && !bValue)
                {
                    return FalseObj;
                }
            }
            return TrueObj;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();            
        }
    }

    public class BooleanToCollapsedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null parameter inverts the input, so true with parameter "x" gives
            // Collapsed. A null or non-bool value makes the cast throw.
            return (((parameter == null) ? (bool)value : !(bool)value) ? Visibility.Visible : Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BooleanToShowFilterPanelModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same inversion rule as the visibility converter, mapped to ShowAlways or Never.
            return (((parameter == null) ? (bool)value : !(bool)value) ? ShowFilterPanelMode.ShowAlways : ShowFilterPanelMode.Never);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BooleanToShowSearchPanelModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same inversion rule, mapped to Always or Never for the search panel.
            return (((parameter == null) ? (bool)value : !(bool)value) ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
