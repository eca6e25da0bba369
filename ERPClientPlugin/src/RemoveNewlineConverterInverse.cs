/*
 * Leaves values unchanged on the way back. On the way to the view, it replaces three marker
 * strings with "{0}{0}" and trims the result. Non-string values pass through untouched.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class RemoveNewlineConverterInverse : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
                return value;

            var str = ((string)value).Replace("{0}__FAILSAFE_Empty_Field__{0}", "{0}{0}").Replace("__MINREFREF_gfdg_fdsgdsf_zuhui_prüÜÄÖÜßF", "{0}{0}").Replace("__CKREF_reffield_empty{0}{0}{0}{0}", "{0}{0}").Trim();

            // A string that is empty after trimming, including an all-whitespace one, also becomes
            // "{0}{0}".
            if (str == string.Empty)
                return "{0}{0}";

            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
