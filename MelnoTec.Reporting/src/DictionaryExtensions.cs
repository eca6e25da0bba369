/*
 * Reads settings from a string-to-string dictionary with fallbacks. GetValue is the one lookup
 * every other method goes through, and it turns a null dictionary or a missing key into null. The
 * typed readers then map null, empty or unparseable text to the caller's default.
 */
using System.Collections.Generic;

internal static class DictionaryExtensions
{
    public static string GetValue(this Dictionary<string, string> dictionary, string key)
    {
        if (dictionary == null)
        {
            return null;
        }
        // A null key makes ContainsKey throw ArgumentNullException; a null dictionary is already
        // handled above.
        if (!dictionary.ContainsKey(key))
        {
            return null;
        }
        return dictionary[key];
    }

    public static string GetValueOrDefault(this Dictionary<string, string> dictionary, string key, string defaultValue)
    {
        string value = dictionary.GetValue(key);
        // An empty string is returned as is here, unlike in GetValueIfNotEmpty.
        if (value == null)
        {
            return defaultValue;
        }
        return value;
    }

    public static string GetValueIfNotEmpty(this Dictionary<string, string> dictionary, string key, string defaultValue)
    {
        string value = dictionary.GetValue(key);
        if (string.IsNullOrEmpty(value))
        {
            return defaultValue;
        }
        return value;
    }

    public static bool GetBool(this Dictionary<string, string> dictionary, string key, bool defaultValue)
    {
        string value = dictionary.GetValue(key);
        if (string.IsNullOrEmpty(value)) return defaultValue;

        // Exact "True" and "False" are matched first. Otherwise only the lowercased first letter
        // counts, so "Yes" gives true, "no" gives false and "1" falls back to the default.
        if (value == "True") return true;
        if (value == "False") return false;

        value = value.ToLower();

        if (value[0] == 'y' || value[0] == 'j' || value[0] == 't')
            return true;
        else if (value[0] == 'n' || value[0] == 'f')
            return false;

        return defaultValue;
    }

    public static int GetInt(this Dictionary<string, string> dictionary, string key, int defaultValue)
    {
        string value = dictionary.GetValue(key);

        if (value == null)
        {
            return defaultValue;
        }
        int x = defaultValue;
        try
        {
            // Text that does not parse, such as "12a" or a number beyond int range, yields the
            // default.
            if (!int.TryParse(value, out x))
            {
                return defaultValue;
            }
            return x;
        }
        catch (System.Exception)
        {
            return defaultValue;
        }
    }
}
