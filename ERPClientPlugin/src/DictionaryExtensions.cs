/*
 * Extension methods that read typed values from string dictionaries, returning a default or null
 * when the key is missing or the text does not parse. Decimals and dates are parsed with the
 * invariant culture, and integers with the current culture. Booleans go through
 * UtilityFunctions.ToBool, with blank text treated like a missing key. GetValue<T> serves object
 * dictionaries and converts values with Convert.ChangeType.
 */
using MelnoTec.Common;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    static class DictionaryExtensions
    {
        public static string GetStringValue(this Dictionary<string, string> dict, string key, string def = null)
        {
            // A null key returns the default here, whereas the other string-dictionary methods
            // pass the key to ContainsKey, which throws for null.
            return (key != null && dict.ContainsKey(key)) ? dict[key] : def;
        }

        public static int GetIntValue(this Dictionary<string, string> dict, string key, int def = 0)
        {
            // An example: "12" gives 12, while "12.5" or "abc" falls back to def.
            if (dict.ContainsKey(key) && int.TryParse(dict[key], out int val))
                return val;

            return def;
        }

        public static int? GetIntOptValue(this Dictionary<string, string> dict, string key)
        {
            if (dict.ContainsKey(key) && int.TryParse(dict[key], out int val))
                return val;

            return null;
        }

        public static decimal GetDecimalValue(this Dictionary<string, string> dict, string key, decimal def = 0m)
        {
            // NumberStyles.Any accepts thousands separators, exponents and parentheses, so
            // "1,234.5" gives 1234.5, "1e3" gives 1000 and "(3)" gives -3.
            if (dict.ContainsKey(key) && decimal.TryParse(dict[key], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal val))
                return val;

            return def;
        }

        public static decimal? GetDecimalOptValue(this Dictionary<string, string> dict, string key)
        {
            if (dict.ContainsKey(key) && decimal.TryParse(dict[key], NumberStyles.Any, CultureInfo.InvariantCulture, out decimal val))
                return val;

            return null;
        }

        public static bool GetBoolValue(this Dictionary<string, string> dict, string key, bool def = false)
        {
            if (dict.ContainsKey(key))
            {
                // Empty or whitespace-only text yields the default instead of being passed to
                // ToBool.
                if (string.IsNullOrWhiteSpace(dict[key]))
                    return def;

                return UtilityFunctions.ToBool(dict[key]);
            }
            return def;
        }

        public static bool? GetBoolOptValue(this Dictionary<string, string> dict, string key)
        {
            if (dict.ContainsKey(key))
            {
                if (string.IsNullOrWhiteSpace(dict[key]))
                    return null;

                return UtilityFunctions.ToBool(dict[key]);
            }
            return null;
        }

        public static DateTime GetDateTimeValue(this Dictionary<string, string> dict, string key, DateTime def = default(DateTime))
        {
            // When no def is passed, a missing or unparsable value gives DateTime.MinValue.
            if (dict.ContainsKey(key) && DateTime.TryParse(dict[key], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime val))
                return val;

            return def;
        }
        
        public static DateTime? GetTimeValue(this Dictionary<string, string> dict, string key)
        {
            // The text is parsed as in GetDateTimeValue, but the result goes through
            // Helper.RemoveDate; a missing key or unparsable text gives null.
            if (dict.ContainsKey(key) && DateTime.TryParse(dict[key], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime val))
                return Helper.RemoveDate(val);

            return null;
        }

        /// <summary>
        /// A value of a record kept as an expando object (a grid row, a script entity), converted to
        /// T; a missing or null value gives default(T).
        /// </summary>
        public static T GetValue<T>(this IDictionary<string, object> dict, string key)
        {
            if (dict == null || key == null || !dict.TryGetValue(key, out var val) || val == null)
                return default(T);
            // A value that already has type T is returned without conversion.
            if (val is T t)
                return t;
            // For a nullable T the conversion targets the underlying type; for example, a long 5
            // with T = int? becomes int 5. Values with no conversion make ChangeType throw, for
            // example "abc" to int.
            return (T)Convert.ChangeType(val, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        public static DateTime? GetDateTimeOptValue(this Dictionary<string, string> dict, string key)
        {
            // Unlike GetDateTimeValue, there is no default value: a missing key or unparsable text
            // gives null.
            if (dict.ContainsKey(key) && DateTime.TryParse(dict[key], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime val))
                return val;

            return null;
        }
    }
}
