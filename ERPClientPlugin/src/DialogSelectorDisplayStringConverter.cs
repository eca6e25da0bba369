/*
 * Turns a DialogSelectionHelper into its Name for display in a WPF binding, and any other value
 * into null. ConvertBack always returns null, so the conversion only works one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class DialogSelectorDisplayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DialogSelectionHelper helper)
                return helper.Name;
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
