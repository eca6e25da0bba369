using System;
using System.Linq;
using System.Windows.Data;

namespace TorroNix
{
    /// <summary>
    /// Yields true when all bound values are equal to the first value. An empty set gives false.
    /// </summary>
    public class ValuesEqualConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        // Creates an object from an array of Source values.
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 0)
            {
                return false;
            }

            // If the first value is null, then all values should be null.
            if (values[0] == null)
            {
                return values.All((object o) => o == null);
            }

            // Compares the values of all the Source items to the first value.
            return values.All(val => values[0].Equals(val));
        }

        // Gets the converted versions of an "aggregated" back to an array of objects.
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
