/*
 * Picks the configuration template for a chart diagram model by building a resource key from the
 * part of its Type name before the first underscore.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.Chart.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Chart.Templates;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart {
    public class ChartDiagramConfigTemplateSelector : DataTemplateSelector {
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            if (!(item is IChartDiagramModel))
                return null;

            string typeStr = ((IChartDiagramModel)item).Type.ToString();
            int separatorIndex = typeStr.IndexOf('_');
            // A name such as A_B gives the key AConfigDataTemplate; with no underscore, or one at
            // index 0, the whole name is used.
            if (separatorIndex > 0)
                typeStr = typeStr.Substring(0, separatorIndex);
            // A key missing from ChartTemplates, or a resource that is not a DataTemplate, yields
            // null.
            return ChartTemplates.Resources[typeStr + "ConfigDataTemplate"] as DataTemplate;
        }
    }
}
