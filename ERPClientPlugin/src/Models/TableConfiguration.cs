/*
 * Holds the columns of a table configuration deserialized from XML.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	public class TableConfiguration
	{
		public ColumnConfig[] Columns;

		public TableConfiguration()
		{
		}
	}
}
