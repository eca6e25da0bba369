/*
 * Links one column of an enum-based table configuration to an ERP field or an expression.
 * TableAssignmentConfig is the change-notifying record that gets stored, and TableAssignmentModel
 * wraps it for editing while borrowing the table and child selector from its parent.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class TableAssignmentConfig : MelnoTec.DMS.ClientPlugin.ERP.Forms.ObservableObject
	{
		public TableAssignmentConfig()
		{
		}
		private string m_tablefield;
		public string TableField
		{
			get { return m_tablefield; }
			set { m_tablefield = value; OnPropertyChanged(nameof(TableField)); }
		}

		private string m_erpField;
		public string ERPField
		{
			get { return m_erpField; }
			set { m_erpField = value; OnPropertyChanged(nameof(ERPField)); }
		}

		private string m_expression;
		public string Expression
		{
			get { return m_expression; }
			set { m_expression = value; OnPropertyChanged(nameof(Expression)); }
		}
	}

	internal class TableAssignmentModel : BindableBase
	{
		/// <summary>
		/// Without a stored config, it starts one whose TableField is the column name and whose ERP
		/// field and expression are unset.
		/// </summary>
		public TableAssignmentModel(TableFieldAssignmentModel parent, ColumnConfig column, TableAssignmentConfig config)
		{
			Parent = parent;
			ColumnName = column.Name;
			if (config == null)
			{
				Config = new TableAssignmentConfig
				{
					TableField = ColumnName,
				};
				return;
			}

			Config = config;
		}

		/// <summary>
		/// Forwards to the parent, so all rows share one selector and one table.
		/// </summary>
		public TableColumnChildSelector ChildSelector { get { return Parent.ChildSelector; } }
		public MgmtTableWrapperBase Table { get { return Parent.Table; } }

		public string ColumnName { get { return GetValue<string>(); } private set { SetValue(value); } }
		public TableAssignmentConfig Config { get { return GetValue<TableAssignmentConfig>(); } set { SetValue(value); } }
		public TableFieldAssignmentModel Parent { get { return GetValue<TableFieldAssignmentModel>(); } private set { SetValue(value); } }
	}
}
