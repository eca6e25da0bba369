namespace TorroNix.PropertiesManagement.Views
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;

	/// <summary>
	/// Checks a given string and returns visible if not null/empty and not visible otherwise.
	/// </summary>
	internal class StringIsNullOrEmptyToVisibilityConverter : IValueConverter
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="StringIsNullOrEmptyToVisibilityConverter"/> class.
		/// </summary>
		public StringIsNullOrEmptyToVisibilityConverter()
        {
        }

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// A non-string value, null or "" collapses the element, and whitespace stays visible;
			// Collapsed also frees the layout space.
			if (value is string toConvert && !string.IsNullOrEmpty(toConvert))
			{
				return Visibility.Visible;
			}

            return Visibility.Collapsed;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only, so nothing is written back.
            return null;
        }
	}
}
