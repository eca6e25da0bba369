/*
 * Two-way WPF converter between a string read with UtilityFunctions.ToBool and a bool that tells
 * whether it matches an expected value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class StringToBoolConverter : IValueConverter
    {
        public StringToBoolConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed bool parameter changes the expected value; any other parameter, a
            // string included, leaves it true.
            var expectedValue = true;
            if (parameter is bool)
                expectedValue = (bool)parameter;
            if (value is string)
                return UtilityFunctions.ToBool((string)value) == expectedValue;
            else
                return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Mirrors Convert. With parameter false, true becomes "false" and false becomes
            // "true"; values that are not bools give null.
            var trueValue = true;
            if (parameter is bool)
                trueValue = (bool)parameter;
            if (value is bool)
            {
                if (((bool)value) == trueValue)
                    return "true";
                else
                    return "false";
            }
            else
                return null;
        }
    }
}
