using MelnoTec.ERP.Configuration;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    /// <summary>
    /// Selects a template row to display a cell in
    /// </summary>
    public class ParameterRowTemplateSelector : DataTemplateSelector 
    {
        /// <summary>
        /// The actual template selector for cell templates
        /// </summary>
        ParameterTemplateSelector m_actualSelector = new ParameterTemplateSelector();

        /// <summary>
        /// Overrides template selection to pass on to <see cref="m_actualSelector"/> using the Cell's The actual datocntext
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The grid passes cell data rather than the row object, so the row is unwrapped here;
            // any other item type yields a null row and therefore no template.
            var cellItem = item as EditGridCellData;
            return m_actualSelector.SelectTemplate(cellItem?.Row, container);
        }
    }


    /// <summary>
    /// Selects the template to display a parameter value in
    /// </summary>
    public class ParameterTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Overrides Template selection to find a template based on the parameters datatype
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // An empty name marks "no template found"; only parameters and parameter groups ever
            // set a name.
            string templateName = string.Empty;
            var conc = item as ApplicationConfigParameter;
            if (conc != null)
            {
                // Any item type without its own case, including new ones added later, falls back
                // to the string editor.
                switch (conc.ItemType)
                {
                    case ERPConfigurationItemType.Bool:
                        templateName = "boolTemplate";
                        break;
                    case ERPConfigurationItemType.Int:
                        templateName = "intTemplate";
                        break;
                    case ERPConfigurationItemType.Double:
                        templateName = "doubleTemplate";
                        break;
                    case ERPConfigurationItemType.Date:
                        templateName = "dateTemplate";
                        break;
                    case ERPConfigurationItemType.Time:
                        templateName = "timeTemplate";
                        break;
                    case ERPConfigurationItemType.DateTime:
                        templateName = "datetimeTemplate";
                        break;
                    case ERPConfigurationItemType.MailProfile:
                        templateName = "mailProfileTemplate";
                        break;
                    default:
                        templateName = "stringTemplate";
                        break;
                }
            }
            else if (item is ApplicationConfigParameterGroup)
                templateName = "groupTemplate";

            // Unknown items return null so the grid falls back to its default template.
            if (!string.IsNullOrEmpty(templateName))
            {
                // FindResource searches up the element tree and throws if the key is missing, so
                // each name here must exist as a resource above the container, and the container
                // must be a FrameworkElement.
                return (DataTemplate)((FrameworkElement)container).FindResource(templateName);
            }
            return null;
        }
    }
}
