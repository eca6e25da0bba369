/*
 * Picks a status bar template by the item's type, from a StatusbarTemplates dictionary that each
 * thread creates lazily once.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Templates;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class StatusbarTemplateSelector : DataTemplateSelector
    {

        [System.ThreadStatic]
        private static ResourceDictionary s_Resources;

        public static ResourceDictionary Resources
        {
            get
            {
                if (s_Resources == null)
                    s_Resources = new StatusbarTemplates();
                return s_Resources;
            }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The key is the runtime class name without namespace plus "Template", so an item of
            // class Foo looks up "FooTemplate". Null items, missing keys and entries that are not
            // templates give null.
            return item == null ? null : Resources[item.GetType().Name + "Template"] as DataTemplate;
        }
    }
}
