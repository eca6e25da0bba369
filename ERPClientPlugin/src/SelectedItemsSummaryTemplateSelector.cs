/*
 * Supplies the same "summaryTemplate" DataTemplate for every item, taken from a
 * SelectedItemsSummaryTemplates dictionary that each thread creates once and caches.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Templates;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class SelectedItemsSummaryTemplateSelector : DataTemplateSelector
    {

        [System.ThreadStatic]
        private static ResourceDictionary s_Resources;

        public static ResourceDictionary Resources
        {
            get
            {
                if (s_Resources == null)
                    s_Resources = new SelectedItemsSummaryTemplates();
                return s_Resources;
            }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item is ignored. A missing key gives null, and a value that is not a template
            // throws on the cast.
            return (DataTemplate)Resources["summaryTemplate"];
        }
    }
}
