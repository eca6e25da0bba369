/*
 * A WPF binding converter that swaps the stored policy value "hupw" for its translated display
 * name and back again. Convert("hupw") yields Text.PWD_HERR_FRAU_NAME, and ConvertBack of that
 * name yields "hupw". Any other string, and any value that is not a string, passes through
 * unchanged in both directions.
 */
using System;
using System.Windows.Data;

namespace TorroNix.Config
{
    public class PwdPolicyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not strings are returned unchanged.
            if (value is string)
            {
                return PolicyNameMap(value as string);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string val)
            {
                return PolicyValueMap(val);
            }

            return value;
        }

        private string PolicyNameMap(string policyValue)
        {
            // string.Equals does an ordinal, case-sensitive comparison, so "HUPW" is not mapped.
            return string.Equals(policyValue, "hupw") ? Text.PWD_HERR_FRAU_NAME : policyValue;
        }

        private string PolicyValueMap(string policyName)
        {
            // The reverse map compares against the translated name, so it follows whatever the
            // translation returns at call time.
            return string.Equals(policyName, Text.PWD_HERR_FRAU_NAME) ? "hupw" : policyName;
        }
    }

    /// <summary>Display names of stored values the configuration pages show.</summary>
    internal static class Text
    {
        /// <summary>The policy stored as "hupw", named as the translation catalog names that key.</summary>
        public static string PWD_HERR_FRAU_NAME => MelnoTec.Common.tr._("hupw");
    }
}
