/*
 * Picks the template for query field menu items: a QueryFieldGroup gets the DxEditFieldSelector
 * template and any other item gets DxFieldMenu, both taken from a QueryGeneratorFieldMenuTemplates
 * dictionary that is created lazily.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace TorroNix.Views
{
    public class FieldMenuTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Thread-static, so each thread builds and caches its own dictionary on first access.
        /// </summary>
        [ThreadStaticAttribute]
        private static ResourceDictionary res;

        public FieldMenuTemplateSelector()
        { }

        public static ResourceDictionary Resources
        {
            get 
            {
                if (res == null)
                    res = new QueryGeneratorFieldMenuTemplates();

                return res; 
            }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is QueryItems.QueryFieldGroup)
            {
                // Yields null if the key is missing or is not a DataTemplate.
                return Resources["DxEditFieldSelector"] as DataTemplate;
            }
            else
            {
                return Resources["DxFieldMenu"] as DataTemplate;
            }
        }
    }
}
