/*
 * WPF multi-binding converter that returns true when every bound value equals the first by
 * object.Equals. An empty array gives false, a single value gives true, and converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class EqualityConverter : IMultiValueConverter
    {
        public EqualityConverter()
        {
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 1)
            {
                return false;
            }

            return values.All(a => object.Equals(a, values[0]));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
