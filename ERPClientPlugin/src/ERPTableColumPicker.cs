using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// ERP table column picker.
	/// </summary>
    internal class ERPTableColumPicker : ViewModelBase
    {
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="column">Column.</param>
		public ERPTableColumPicker(MgmtTableColumnWithTable column)
		{
			// The column constructor reads column.Column.DisplayName, so both objects must be
			// non-null. Interface stays null for this constructor, and Column stays null for the
			// others.
			Column = column;
			Info = Column.Column.DisplayName;
			Name = column.TableName;
			IconName = "Table";
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="ifce">Interface.</param>
		public ERPTableColumPicker(MgmtInterface ifce)
		{
			Interface = ifce;
			// Info is left null for interfaces.
			Name = ifce.DisplayName;
			IconName = "Interfaces";
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="info">Info.</param>
		/// <param name="iconName">Icon name.</param>
		public ERPTableColumPicker(string name, string info, string iconName)
		{
			// Used for free entries that have neither a column nor an interface.
			IconName = iconName;
			Info = info;
			Name = name;
		}

		/// <summary>
		/// Gets the column.
		/// </summary>
		/// <value>The column.</value>
		public MgmtTableColumnWithTable Column { get; private set; }

		/// <summary>
		/// Gets the interface.
		/// </summary>
		/// <value>The interface.</value>
		public MgmtInterface Interface { get; private set; }

        /// <summary>
        /// Column name.
        /// </summary>
        public string Name { get; private set; }

		/// <summary>
		/// Column info.
		/// </summary>
		public string Info { get; private set; }

		/// <summary>
		/// Icon name.
		/// </summary>
		public string IconName { get; private set; }
    }
}
