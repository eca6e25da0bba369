/*
 * Multi-binding converter that yields true only when the first value is a grid NotLoadedObject
 * placeholder and the second is RowData whose view is scrolled to the very top; every other input
 * yields false.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using DevExpress.Xpf.Grid;
    using System.Windows.Data;
    using System;

    public class RowStateConverter : IMultiValueConverter
    {
        public RowStateConverter() { }
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Exactly two values are required, in this order; a null array or any other count or
            // type falls through to false.
            if (value != null && value.Length == 2 && value[0] is DevExpress.Data.NotLoadedObject && value[1] is RowData)
            {
                RowData rd = value[1] as RowData;
                return rd.View.TopRowIndex == 0;
            }
            else
            {
                return false;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
