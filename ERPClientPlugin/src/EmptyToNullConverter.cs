/*
 * A value converter that turns an empty string into null and passes every other value through
 * unchanged, including whitespace-only strings.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Windows.Data;

    public class EmptyToNullConverter : IValueConverter
    {
        public EmptyToNullConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string && string.IsNullOrEmpty(value as string))
            {
                return null;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is passed back as is, so an empty string typed in the target reaches the
            // source as an empty string.
            return value;
        }
    }
}
