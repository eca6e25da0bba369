/*
 * Picks the data template for a configuration view. Items that have their own tabs get the
 * upper-tabs layout. Otherwise a template set on the nearest ConfigTabs ancestor overrides the
 * shared MainTemplate resource. Tab entries without a header use the same override, and
 * single-control tabs get their own template. Resource lookups start at the container, which must
 * be a FrameworkElement, and throw if the key is not found.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    public class ConfigTabSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is IConfigEdit cfg)
            {
                if (cfg.HasTabs)
                {
                    return (DataTemplate)((FrameworkElement)container).FindResource("UpperTabsTemplate");
                }

                var tabs = GetParentOfType<ConfigTabs>(container);
                if (tabs?.MainConfigTemplate != null)
                {
                    return tabs.MainConfigTemplate;
                }

                return (DataTemplate)((FrameworkElement)container).FindResource("MainTemplate");
            }

            if (item is TabInfo tab)
            {
                // A headerless tab that finds no override falls through to the single-control and
                // main template checks.
                if (tab.Header == null)
                {
                    var tabs = GetParentOfType<ConfigTabs>(container);
                    if (tabs?.MainConfigTemplate != null)
                    {
                        return tabs.MainConfigTemplate;
                    }
                }

                if (tab.IsSingleControl)
                {
                    return (DataTemplate)((FrameworkElement)container).FindResource("SingleTabTemplate");
                }

                return (DataTemplate)((FrameworkElement)container).FindResource("MainTemplate");
            }

            // Any other item type gets no template from this selector.
            return null;
        }

        /// <summary>
        /// Walks up the visual tree starting at the parent of depObj and returns the nearest
        /// ancestor of type T, or null at the root; depObj itself is never matched.
        /// </summary>
        private static T GetParentOfType<T>(DependencyObject depObj) where T : class
        {
            if (depObj == null)
            {
                return null;
            }

            var parentObject = VisualTreeHelper.GetParent(depObj);
            if (parentObject == null)
            {
                return null;
            }

            if (parentObject is T parent)
            {
                return parent;
            }

            //use recursion to proceed with next level
            return GetParentOfType<T>(parentObject);
        }
    }
}
