/*
 * Turns a color string, or any value's ToString text, into a WPF brush through one BrushConverter
 * per converter instance, giving null for empty or unparsable input.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;


namespace MelnoTec.DMS.ClientPlugin.BAF
{
	public class StringToBrushConverter : IValueConverter
    {
		BrushConverter brushConverter = new System.Windows.Media.BrushConverter();

		public StringToBrushConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string colorValue = value?.ToString();
            if (string.IsNullOrEmpty(colorValue))
                return null;

            try
            {
                // Invalid color text throws here; the exception is logged and null is returned, so
                // a bad value leaves no brush instead of breaking the binding.
                return brushConverter.ConvertFromString(colorValue);
            }
            catch (Exception ex)
            {
                Common.Logging.WriteException(ex);
                return null;
            }
		}

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Passes the value back unchanged; no brush-to-string conversion is done.
            return value;
        }
    }
}
