/*
 * Picks the series configuration template for a chart model from the part of its Type name after
 * the first underscore. It returns null when there is no such part.
 */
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
            
            string typeStr = ((IChartDiagramModel)item).Type.ToString();
            int separatorIndex = typeStr.IndexOf('_');
            // A name like A_B gives BConfigDataTemplate, and A_B_C gives B_CConfigDataTemplate. A
            // name with no underscore, or with one only at the start or end, returns null.
            if (separatorIndex > 0 && separatorIndex + 1 < typeStr.Length)
                typeStr = typeStr.Substring(separatorIndex + 1);
            else return null;
            return ChartTemplates.Resources[typeStr + "ConfigDataTemplate"] as DataTemplate;
        }
    }
}
