/*
 * WPF value converter that shows a string property as a bool and writes it back as "true" or
 * "false", optionally inverted by a bool converter parameter.
 */
using System;
using System.Windows.Data;



namespace MelnoTec.DMS.ClientPlugin.BAF
{
	public class StringToBoolConverter : IValueConverter
    {
        public StringToBoolConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool compareValue = true;
            // Only an actual bool parameter changes the comparison; a plain XAML string such as
            // "False" is not a bool, so the default true stays.
            if (parameter is bool)
                compareValue = (bool)parameter;

            // The parsed result is compared with compareValue, so a false parameter inverts the
            // output; non-string input, including null, gives false.
            if (value is string strValue)
                return Common.UtilityFunctions.ToBool(strValue) == compareValue;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool compareValue = true;
            if (parameter is bool)
                compareValue = (bool)parameter;

            if (value is bool boolValue)
            {
                // With a false parameter, an unchecked value (false) matches and stores "true".
                if (boolValue == compareValue)
                    return "true";

                return "false";
            }

            return null;
        }
    }
}
