/*
 * Picks the WPF data template for a context menu entry from its runtime type. The templates come
 * from a shared ContextMenuTemplates dictionary that is created lazily, once per thread.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Templates;
using system = System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class ContextMenuTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Thread-static because a WPF ResourceDictionary and its templates belong to the thread
        /// that created them, so each UI thread builds its own copy.
        /// </summary>
        [system.ThreadStatic]
        private static system.Windows.ResourceDictionary _Resources;

        public ContextMenuTemplateSelector()
        {
        }

        /// <summary>
        /// Creates the dictionary the first time the current thread reads it and returns that same
        /// instance afterwards.
        /// </summary>
        public static ResourceDictionary Resources => LazyInitializer.EnsureInitialized(ref _Resources, () => new ContextMenuTemplates());

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The more specific entry types are tested first. Any other item goes to the base
            // selector, which returns null and so leaves the default template in place.
            if (item is SeparatorContextMenuAction)
            {
                return (DataTemplate)Resources["SeparatorTemplate"];
            }
            else if (item is GroupContextMenuAction)
            {
                return (DataTemplate)Resources["GroupTemplate"];
            }
            else if (item is ContextMenuAction)
            {
                return (DataTemplate)Resources["ActionTemplate"];
            }
            else return base.SelectTemplate(item, container);
        }
    }
}
