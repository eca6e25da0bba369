using System;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.Chart.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Chart.Templates;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart {
    public class ChartSeriesConfigTemplateSelector : DataTemplateSelector {
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            if (!(item is IChartDiagramModel))
                return null;
            
            string typeStr = ((ChartType)((IChartDiagramModel)item).Type).ToString();
            int i = typeStr.IndexOf('_');
            // The series part is the text after the first underscore; a name with no underscore,
            // or ending in one, gives no template. Example: "Xy_Line" gives
            // "LineConfigDataTemplate".
            if (i > 0 && i + 1 < typeStr.Length)
                typeStr = typeStr.Substring(i + 1);
            else return null;
            return ChartTemplates.Resources[typeStr + "ConfigDataTemplate"] as DataTemplate;
        }
    }
}
