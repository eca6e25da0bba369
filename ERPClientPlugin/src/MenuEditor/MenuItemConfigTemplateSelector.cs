/*
 * Picks the editing DataTemplate for a menu item model from its runtime type. The templates are
 * looked up by key in a MenuItemConfigTemplates dictionary that is created on first use.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    public class MenuItemConfigTemplateSelector : DataTemplateSelector
    {
        public MenuItemConfigTemplateSelector()
        {
        }

        /// <summary>
        /// Because the field is ThreadStatic, each thread that reads Resources creates and keeps
        /// its own dictionary instance.
        /// </summary>
        [ThreadStatic]
        private static ResourceDictionary m_dict;
        public static ResourceDictionary Resources
        {
            get
            {
                if (m_dict == null)
                    m_dict = new MenuItemConfigTemplates();
                return m_dict;
            }
        }

        public override DataTemplate SelectTemplate(object item,
            DependencyObject container)
        {
            // The checks run in order and the first match wins; any other type, and null, gets
            // null back.
            if (item is ViewActionItemModel)
                return (DataTemplate)Resources["ViewActionTemplate"];
            else if (item is GroupMainItemModel)
                return (DataTemplate)Resources["MainGroupTemplate"];
            else if (item is GroupMenuItemModel)
                return (DataTemplate)Resources["MenuGroupTemplate"];
            else if (item is RefMainItemModel)
                return (DataTemplate)Resources["MainRefTemplate"];
            return null;
        }
    }
}
