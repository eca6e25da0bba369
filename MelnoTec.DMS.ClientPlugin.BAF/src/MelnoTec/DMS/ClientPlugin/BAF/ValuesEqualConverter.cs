/*
 * Multi-binding converter that returns true when every bound value equals the first.
 */
using System;
using System.Linq;
using System.Windows.Data;


namespace MelnoTec.DMS.ClientPlugin.BAF
{
	public class ValuesEqualConverter : IMultiValueConverter
    {
        public ValuesEqualConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty array gives false.
            if (values.Length == 0)
                return false;

            // A null first value cannot call Equals, so then all values must be null.
            if (values[0] == null)
                return values.All(a => (a == null));

            // The first value's Equals decides, so a boxed int 1 and a long 1 count as unequal.
            return values.All(a => values[0].Equals(a));
        }

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
	}
}
