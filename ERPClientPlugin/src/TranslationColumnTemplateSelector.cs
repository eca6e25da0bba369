/*
 * Chooses the cell template for translation grid columns: integer columns get one resource key,
 * and every other item gets the default key. The template is found in the container's resources,
 * so the container must be a Control.
 */
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class TranslationColumnTemplateSelector : DataTemplateSelector
	{
		public TranslationColumnTemplateSelector()
			: base()
		{
		}
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			string key = w.bcm(-643501180);
			TranslationGridColumn column = item as TranslationGridColumn;
			if (column != null && column.DataType == ERPDataType.Integer) {
				key = w.bcm(-643490560);
			}
			return (DataTemplate)((Control)container).FindResource(key);
		}
	}
}
