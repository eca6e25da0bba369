/*
 * Value converter that turns a DevExpress BaseValidationError into its ErrorContent and passes any
 * other value through unchanged.
 */
using System;
using System.Windows.Data;
using DevExpress.Xpf.Editors.Validation;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class ToolTipContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is BaseValidationError)
                return ((BaseValidationError)value).ErrorContent;

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back always yields null.
            return null;
        }
    }
}
