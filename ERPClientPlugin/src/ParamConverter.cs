/*
 * Multi-value converter that packs all bound values into one object array.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class ParamConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns a shallow copy, so the result is a separate array from the one the binding
            // passed in. Null stays null.
            return values?.Clone();
        } // Convert

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Hands the array back as it is, or returns null when the value is not an object
            // array.
            return value as object[];
        } // ConvertBack
    }
}
