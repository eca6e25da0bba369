/*
 * Ignores the item and returns the same template for every item, looked up by resource key from
 * the container, which must be a Control or the cast throws.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	class ColumnTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			return (DataTemplate)((Control)container).FindResource("DevExpressDemoSelectorDataTemplate");
		}
	}
}
