/*
 * Builds the view for a chart's diagram part: a ChartType value is cut to the enum name before its
 * first underscore, and that name's template in ChartTemplates.Resources is instantiated for
 * display.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MelnoTec.DMS.ClientPlugin.ERP.Chart.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Chart.Templates;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart {
    public class ChartDiagramConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Null or any value that is not a ChartType gives null, so the binding target gets no
            // content.
            if (!(value is ChartType))
                return null;
            var type = (ChartType)value;

            string typeStr = type.ToString();
            int separatorIndex = typeStr.IndexOf('_');
            if (separatorIndex > 0)
                typeStr = typeStr.Substring(0, separatorIndex);
            // Unlike the selector, this looks up the bare diagram name with no
            // "ConfigDataTemplate" suffix.
            var template = ChartTemplates.Resources[typeStr] as DataTemplate;
            // Each conversion loads a new element tree from the template; a key with no
            // DataTemplate behind it gives null.
            if (template != null)
                return (FrameworkElement)template.LoadContent();
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
