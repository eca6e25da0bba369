using System;
using System.Windows;
using System.Windows.Controls;
using TorroNix.HomeView.Models;

namespace TorroNix.Views
{
    /// <summary>
    /// Picks the bar item template for a button of the home view's pop-up menus: a separator or a
    /// button with its icon.
    /// </summary>
    internal class ToolbarTemplateSelector : DataTemplateSelector
    {
        [ThreadStatic]
        private static ResourceDictionary s_resources;

        private static ResourceDictionary Resources => s_resources ?? (s_resources = new ToolbarTemplates());

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is ButtonModel button))
                return null;
            return Resources[button.IsSeparator ? "SeparatorTemplate" : "ButtonTemplate"] as DataTemplate;
        }
    }
}
