/*
 * Chooses the data template for bar button entries: separators get SeparatorTemplate, and any
 * other item, null included, gets ItemTemplate. Both templates are assigned from outside through
 * the properties.
 */
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public class BarButtonSelector : DataTemplateSelector
    {
        public BarButtonSelector()
        {}

        public DataTemplate SeparatorTemplate { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is BarButtonSeparator)
            {
                return this.SeparatorTemplate;
            }
            else
            {
                return this.ItemTemplate;
            }
        }
    }
}
