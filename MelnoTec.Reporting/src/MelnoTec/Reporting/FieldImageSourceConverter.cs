/*
 * Picks the icon for each node in the report designer's field list. When the node's data source
 * implements IFieldIconProvider, that provider is asked first, using the node's data member path.
 * If it returns no icon, or the value is not such a node, the DevExpress type-based converter
 * decides instead. ConvertBack always goes straight to that converter.
 */
using System;
using System.Linq;
using System.Windows.Data;
using DevExpress.Xpf.Reports.UserDesigner.FieldList;
using DevExpress.Xpf.Reports.UserDesigner.Native;
using System.Windows.Media;

namespace MelnoTec.Reporting
{
    public class FieldImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Exposes the base converter's Convert and ConvertBack through typed methods that the
        /// outer converter can call.
        /// </summary>
        class FallbackConverter : TypeSpecificsToImageSourceConverter
        {
            public ImageSource ConvertFallback(FieldListNodeBase value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return base.Convert(value, targetType, parameter, culture);
            }

            public FieldListNodeBase ConvertBackFallback(ImageSource value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return base.ConvertBack(value, targetType, parameter, culture);
            }
        }

        FallbackConverter m_fallback;

        
        public FieldImageSourceConverter()
        {
            m_fallback = new FallbackConverter();
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var node = value as FieldListNodeBase;
            if (node != null && node.DataSource is IFieldIconProvider)
            {
                // A DataMember such as "Orders.Customer.Name" is passed as the path ["Orders",
                // "Customer", "Name"].
                var icon = (node.DataSource as IFieldIconProvider).GetFieldIcon(node.DataMember.Split('.').ToArray());
                if (icon != null)
                    return icon;
            }
            // Values that are not nodes arrive here as null.
            return m_fallback.ConvertFallback(node, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return m_fallback.ConvertBackFallback(value as ImageSource, targetType, parameter, culture);
        }
    }
}
