/*
 * Builds the view for a chart's series part: the ChartType name after its first underscore selects
 * a template in ChartTemplates.Resources, which is instantiated for display.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MelnoTec.DMS.ClientPlugin.ERP.Chart.Templates;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart {
    public class ChartSeriesConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (!(value is ChartType))
                return null;
            var type = (ChartType)value;

            string typeStr = type.ToString();
            int separatorIndex = typeStr.IndexOf('_');
            // Same split as the series selector, but the key has no suffix, e.g. "Xy_Line" gives
            // "Line".
            if (separatorIndex > 0 && separatorIndex + 1 < typeStr.Length)
                typeStr = typeStr.Substring(separatorIndex + 1);
            else return null;
            // Only names with text on both sides of the first underscore get this far, e.g.
            // "Xy_Line"; the others have already returned null.
            var template = ChartTemplates.Resources[typeStr] as DataTemplate;
            // A fresh element tree is loaded on every conversion; an unknown key gives null.
            if (template != null)
                return (FrameworkElement)template.LoadContent();
            return null;

        }

        /// <summary>
        /// Only the ChartType-to-view direction is supported; converting back gives null for any
        /// input.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
