/*
 * Supplies tree child nodes: an IDataColumnInfo item yields its Columns, and any other item yields
 * null, meaning no children.
 */
using System.Collections;
using DevExpress.Data;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
	internal class FieldsChildSelector : IChildNodesSelector
	{
		public System.Collections.IEnumerable SelectChildren(object item)
		{
			if (item is IDataColumnInfo)
			{
				return ((IDataColumnInfo)item).Columns;
			}
			else
			{
				return null;
			}
		}
	}
}
