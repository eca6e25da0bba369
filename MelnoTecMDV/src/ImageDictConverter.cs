using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;

namespace TorroNix
{
    /// <summary>
    /// Converts a value (a selection entry) to its image through Images; a value without an image
    /// gives null.
    /// </summary>
    internal class ImageDictConverter : IValueConverter
    {
        public IDictionary<string, ImageSource> Images { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string key = value?.ToString();
            if (key == null || Images == null)
                return null;
            return Images.TryGetValue(key, out ImageSource image) ? image : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
