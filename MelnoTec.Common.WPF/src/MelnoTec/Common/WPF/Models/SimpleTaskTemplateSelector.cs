/*
 * Picks the visual template for a dialog entry. A template from the entry's own GetTemplate wins.
 * Otherwise buttons and icon labels get their named resource templates, and everything else gets
 * the label template.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.Common.WPF.Models
{
    sealed class SimpleTaskTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // default template --> Label
            // custom templates can be definded inside the derived class and shared via GetTemplate method

            SimpleTaskControl data = item as SimpleTaskControl;
            // item may be any object or null; in those cases data is null and the type checks
            // below choose the template.
            if (data != null)
            {
                DataTemplate template = data.GetTemplate();
                if (template != null)
                    return template;
            }

            // container must be a FrameworkElement. FindResource searches it, its ancestors and
            // the application resources, and throws if the key is missing.
            if (item is SimpleTaskButton)
                return (DataTemplate)((FrameworkElement)container).FindResource("SimpleTaskButtonTemplate");
            else if (item is SimpleTaskIconLabel)
                return (DataTemplate)((FrameworkElement)container).FindResource("SimpleTaskIconLabelTemplate");
            else
                return (DataTemplate)((FrameworkElement)container).FindResource("SimpleTaskLabelTemplate");
        }
    }
}
