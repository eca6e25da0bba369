/*
 * A plain holder pairing a list of column settings with a view configuration; it has no logic, and
 * both values stay null until assigned.
 */
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
	internal class LUETag
	{
		private List<IColumnInfo> columnConfig;
		private ERPViewConfiguration viewConfig;

		public LUETag()
		{
		}
		public List<IColumnInfo> ColumnConfig
		{
			get
			{
				return columnConfig;
			}
			set
			{
				columnConfig = value;
			}
		}

		public ERPViewConfiguration ViewConfig
		{
			get
			{
				return viewConfig;
			}
			set
			{
				viewConfig = value;
			}
		}
	}
}
