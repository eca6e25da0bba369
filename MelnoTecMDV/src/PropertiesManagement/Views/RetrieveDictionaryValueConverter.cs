namespace TorroNix.PropertiesManagement.Views
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Windows.Data;

	/// <summary>
	/// Checks a given input (UID mostly) against a dictionary and returns the corresponding entry.
	/// </summary>
	internal class RetrieveDictionaryValueConverter : IMultiValueConverter
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="RetrieveDictionaryValueConverter"/> class.
		/// </summary>
		public RetrieveDictionaryValueConverter()
        {
        }

        /// <inheritdoc />
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects exactly two bindings, the key and then the dictionary; any other count
            // yields null.
            if (values == null || values.Length != 2)
            {
                return null;
            }

            string key = values[0] as string;
            IDictionary<string, string> dictionary = values[1] as IDictionary<string, string>;
            // A blank key, a missing or differently typed dictionary, or an absent key all yield
            // null rather than throwing.
            if (string.IsNullOrWhiteSpace(key) || dictionary == null || !dictionary.ContainsKey(key))
            {
                return null;
            }

            return dictionary[key];
        }

        /// <inheritdoc />
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only, since a value cannot be mapped back to its key.
            throw new NotSupportedException();
        }
	}
}
