using MelnoTec.ERP.Connection;
using System;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Table column tree item.
    /// </summary> 
    internal class ERPTableColumnTreeItem : ERPTreeItem
    {
        private bool m_extendedIcons;
		private string m_prefix;
        private ERPTableColumnTreeItem m_parent;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="column">The underlying table column.</param>
        /// <param name="elementCache">Element cache.</param>
        /// <param name="extendedIcons">Honor extended icons?</param>
        /// <param name="parent">Parent.</param>
        /// <param name="prefix">Prefix to add to the internal column name.</param>
        public ERPTableColumnTreeItem(MgmtFieldWrapperBase column, MgmtCache elementCache, bool extendedIcons = false, ERPTableColumnTreeItem parent = null, string prefix = null) : base(elementCache)
		{
		    // m_extendedIcons must be set before SetIcon. m_prefix is assigned afterwards because
		    // SetIcon does not read it.
		    m_parent = parent;
            Column = column;
			m_extendedIcons = extendedIcons;
            SetIcon();
			m_prefix = prefix;
		}

		/// <summary>
		/// Costructor.
		/// </summary>
		/// <param name="elementCache">Element cache.</param>
		/// <param name="parent">Parent item.</param>
		private ERPTableColumnTreeItem(MgmtCache elementCache, ERPTableColumnTreeItem parent = null) : base(elementCache)
        {
			m_parent = parent;
			SetIcon();
        }

        /// <summary>
        /// Create system group item.
        /// </summary>
        /// <param name="elementCache">Element cache.</param>
        /// <param name="table">Table.</param>
        /// <param name="parent">Parent..</param>
        /// <returns>New table column tree item.</returns>
        public static ERPTableColumnTreeItem GetSystemGroupItem (MgmtCache elementCache, MgmtTableWrapperBase table, ERPTableColumnTreeItem parent = null)
		{
			// IsSystemGroup is set by the initializer after the base constructor's SetIcon has
			// run, so SetIcon is called again here.
			var item = new ERPTableColumnTreeItem(elementCache, parent) { IsSystemGroup = true, Table = table };
			item.SetIcon();
			return item;
        }

		/// <summary>
		/// Is this the system group?
		/// </summary>
		public bool IsSystemGroup { get; private set; }

		/// <summary>
		/// Table.
		/// </summary>
		public MgmtTableWrapperBase Table { get; private set; }

        /// <summary>
        /// ERP data type.
        /// </summary>
        public ERPDataType Type
        {
            // Throws for a system-group item, which has no Column.
            get => Column.Type;
        }

        /// <summary>
        /// Check and set icons.
        /// </summary>
        protected override void SetIcon()
		{
			// The order matters: a system group wins, then extended icons, then the interface
			// type.
			if (IsSystemGroup) 
			{
				IconName = "ErpColumnSystem";
                return;
			}

            if (m_extendedIcons)
            {
                IconName = TypeHelpers.GetIconName(Type);
                return;
            }

            if (Column?.Type == ERPDataType.ERP_INTERFACE)
            {
                IconName = "ErpInterface";
                return;
            }

            IconName = "ErpColumn";
		}

        /// <summary>
        /// Gets the table column.
        /// </summary>
        /// <value>The table column.</value>
        public MgmtFieldWrapperBase Column { get; private set; }

		/// <inheritdoc/>
        public override string DisplayName
        {
            get
            {
                if (!IsSystemGroup)
                {
                    return Column.DisplayName;
                }

                return tr._("SystemGroup");
            }
		}

		/// <inheritdoc/>
		public override string InternalName
		{
			get
			{
				// For a system group the name is just the prefix, which may be null and then gives
				// an empty string.
				return m_prefix + (IsSystemGroup ? string.Empty : Column.ColumnName);
			}
		}

        /// <summary>
        /// Column name with full path.
        /// </summary>
		public string FullDisplayName
		{
			get
			{
				string display = string.Empty;

                // A system group adds no segment of its own, e.g. Order > System > Date gives
                // "Order.Date".
                if (ParentItem != null)
				{
					display = ParentItem.FullDisplayName;
				}
	            
	            if (IsSystemGroup)
	            {
	            	return display;
				}

				if (!string.IsNullOrEmpty(display))
				{
					display = display + ".";
				}

				return display + Column.DisplayName;
			}
		}

		/// <summary>
		/// Column name with full path.
		/// </summary>
		public string ColumnName
		{
			get
			{
                if (Column == null)
                {
					return string.Empty;
                }

				// Skips a system-group parent, so paths hold only real columns, e.g.
				// "Customer.Name".
				if (RealParent != null)
				{
					return RealParent.ColumnName + "." + Column.ColumnName;
				}

				return Column.ColumnName;
			}
		}

		/// <summary>
		/// Gets the real parent.
		/// </summary>
		/// <value>The real parent.</value>
		private ERPTableColumnTreeItem RealParent
		{
			get
			{
                if (ParentItem?.IsSystemGroup == true)
                {
					return ParentItem.ParentItem;
                }

                return ParentItem;
			}
		}

        /// <inheritdoc/>
        public override int ID
        {
            // A system-group item has no Column, so it takes a negative ID derived from its parent.
            get => Column?.Id ?? -(m_parent?.ID ?? 0) - 1;
        }

        /// <inheritdoc/>
		public override int Parent => m_parent?.ID ?? 0;

		/// <summary>
		/// Parent.
		/// </summary>
		public ERPTableColumnTreeItem ParentItem => m_parent;

        /// <inheritdoc/>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
