/*
 * Root export node that takes its table from the parent when constructed and adds the table name
 * to its label, for example "Export (Customers)", with an empty root path.
 */
using System;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	class MgmtRootExportFieldModel : MgmtRootExportFieldBaseModel
	{
		public MgmtRootExportFieldModel(String name, IMgmtExportModel parent, Boolean allowEditingOfName, Boolean isNew) : base(name, parent, allowEditingOfName, isNew)
		{
			Table = parent.Table;
		}

		public override String DisplayName => base.DisplayName + " (" + Table.DisplayName + ")";

		public override String RootPath => String.Empty;
	}
}
