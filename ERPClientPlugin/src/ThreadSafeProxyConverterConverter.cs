/*
 * Value converter that replaces a DevExpress ReadonlyThreadSafeProxyForObjectFromAnotherThread
 * with its OriginalRow, so bindings see the underlying row; any other value passes through
 * unchanged.
 */
using System;
using System.Windows.Data;
using DevExpress.Data.Async.Helpers;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class ThreadSafeProxyConverterConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture
        )
        {
            if (value is ReadonlyThreadSafeProxyForObjectFromAnotherThread)
            {
                return (value as ReadonlyThreadSafeProxyForObjectFromAnotherThread).OriginalRow;
            }
            return value;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture
        )
        {
            // No reverse mapping exists, so the bound value is returned unchanged.
            return value;
        }
    }
}
