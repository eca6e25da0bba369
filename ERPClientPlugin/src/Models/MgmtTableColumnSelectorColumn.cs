/*
 * A node in a tree used to choose which table columns appear in a view. A root node stands for a
 * table and has an empty path. A child node stands for a field reached through its parent columns.
 * A system group node gathers system columns without adding to the path. Checking a field node
 * asks the shared selector to select it, and the returned view column is stored. Display name,
 * internal name, memo and hidden settings are then read from and written to that view column.
 * Every node shares the selector's cache and helper service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.SharedTypes;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class MgmtTableColumnSelectorColumn : ViewModelBase
	{
		private IMgmtTableColumnSelector	m_selector;


		public MgmtTableColumnSelectorColumn(IMgmtTableColumnSelector selector, MgmtTableWrapperBase table)
		{
			m_selector = selector;

			// DataInfo is built once at the root. Child nodes copy it through the private
			// constructor.
			DataInfo = ERPDataInfo.CreateFromElementCache(ElementCache, table.ApplicationId);
			Table = table;
			ColumnPath = new string[0];
		}

		/// <summary>
		/// The shared constructor passes the selector and DataInfo down. It does not set Table.
		/// </summary>
		private MgmtTableColumnSelectorColumn(MgmtTableColumnSelectorColumn parent)
		{
			Parent = parent;
			DataInfo = parent.DataInfo;
			this.m_selector = Parent.m_selector;

			CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);
		}

		public MgmtTableColumnSelectorColumn(MgmtTableColumnSelectorColumn parent, MgmtFieldWrapperBase column) : this(parent)
		{
			// Create a path from the start of the table (this)
			List<string> path = new List<string>();

			// Add the passed column
			path.Add(column.ColumnName);

			// And now iterate the tree ascending
			for (MgmtTableColumnSelectorColumn current = parent; current != null && (current.Column != null || current.IsSystemGroup); current = current.Parent)
			{
				// Ignore the system group column when adding
				if (current.IsSystemGroup)
				{
					continue;
				}

				path.Add(current.Column.ColumnName);
			}

			// Now reverse the array so we have the top object (this) as the first entry
			ColumnPath = path.Reverse<string>().ToArray();

			// Column must be set before IsChecked. The IsChecked setter reads Column and calls
			// SelectColumn or UnselectColumn on the selector during construction.
			Column = column;

			// DataBinary columns always return null as IsSelected
			if (column.Type != ERPDataType.DataBinary)
			{
				IsChecked = m_selector.IsSelected(this);
			}

			CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);
		}

		/// <summary>
		/// A system group node has a Table but no Column, so DisplayName shows the translated
		/// label.
		/// </summary>
		public  static MgmtTableColumnSelectorColumn GetSystemColumnGroup(MgmtTableColumnSelectorColumn parent, MgmtTableWrapperBase table) => new MgmtTableColumnSelectorColumn(parent) { IsSystemGroup = true, Table = table };

		public bool IsSystemGroup { get; private set; }

		private bool CanCopyInternalName() => HasColumn && !string.IsNullOrEmpty(ViewInternalName);

		private void DoCopyInternalName()
		{
			try
			{
				// Clipboard failures are logged and not rethrown.
				System.Windows.Clipboard.SetText(ViewInternalName);
			}
			catch (Exception exception)
			{
				Logging.WriteException(exception);
			}
		}

		/// <summary>
		/// Counts the nodes in the chain from this node upward whose Column id equals the given
		/// field's id. A node with no Column returns 0 and stops the climb, so counting ends at the
		/// root or a system group. For example, field 7 below field 7 gives 2.
		/// </summary>
		public int NumInPath(MgmtFieldWrapperBase column) =>
			Column == null ? 0 :
		 (column.Id == Column.Id ? 1 + (Parent?.NumInPath(column) ?? 0) : (Parent?.NumInPath(column) ?? 0));


		public MgmtCache ElementCache => m_selector.ElementCache;

		public ERPDataInfo DataInfo { get; }

		public ISMEHelperService HelperService => m_selector.HelperService;

		public MgmtTableColumnSelectorColumn Parent
		{
			get => GetValue<MgmtTableColumnSelectorColumn>();
			set => SetValue(value);
		}

		public MgmtFieldWrapperBase Column
		{
			get => GetValue<MgmtFieldWrapperBase>();
			set => SetValue(value);
		}

		public string[] ColumnPath
		{
			get => GetValue<string[]>();
			set => SetValue(value);
		}

		public MgmtTableWrapperBase Table
		{
			get => GetValue<MgmtTableWrapperBase>();
			set => SetValue(value);
		}

		public ColumnInfoMgmtWrapper ViewColumn
		{
			get => GetValue<ColumnInfoMgmtWrapper>();
			set
			{
				// SetValue returns true only when the value changed, and only then are the
				// dependent properties notified.
				if (SetValue(value))
				{
					RaisePropertiesChanged(
						nameof(DisplayName)
						, nameof(ViewDisplayName)
						, nameof(ViewInternalName)
						, nameof(ShowMemo)
						, nameof(Hidden)
					);
				}
			}
		}



		/// <summary>
		/// A null or empty path gives an empty string. Otherwise the segments are joined with dots,
		/// as in "Customer.Name".
		/// </summary>
		public string InternalName => ColumnPath?.Any() != true ? string.Empty : string.Join(".", ColumnPath);

        public string ViewDisplayName { 
			get => ViewColumn?.DisplayName;
			set
			{
				// Without a view column the value is dropped silently.
				if (ViewColumn != null)
					ViewColumn.DisplayName = value;
			}
		}
        public string ViewInternalName => ViewColumn?.FieldName;


		public string AvailableExpression
		{
			get => ViewColumn?.AvailableExpression;
			set
			{
				if (ViewColumn != null)
					ViewColumn.AvailableExpression = value;

				// The notification is raised even when no view column exists.
				RaisePropertyChanged(nameof(AvailableExpression));
			}
		}


		public bool ShowMemo
		{
			get => ViewColumn?.ColumnState?.ShowMemo ?? false;
			set
			{
				if (ViewColumn?.ColumnState != null)
					ViewColumn.ColumnState.ShowMemo = value;
			}
		}

		public bool Hidden
		{
			get => ViewColumn?.ColumnState?.Hidden ?? false;
			set
			{
				if (ViewColumn?.ColumnState != null)
					ViewColumn.ColumnState.Hidden = value;
			}
		}

		public bool AllowMemoEdit => ViewColumn?.AllowMemoEdit ?? false;

		public bool HasColumn => ViewColumn != null;


        public DelegateCommand CopyInternalNameCommand { get; private set; }

        /// <summary>
        /// A system group takes precedence, then the table name for a root node, then the field
        /// name.
        /// </summary>
        public string DisplayName => IsSystemGroup ? tr._("Systemspalten") : Column == null ? Table.DisplayName : Column.DisplayName;

		public bool? IsChecked
		{
			get => GetValue<bool?>();
			set
			{
				// The setter acts even when the value is unchanged.
				SetValue(value);

				// DataBinary columns always return null as IsSelected
				if (Column != null && Column.Type != ERPDataType.DataBinary)
				{
					if (IsChecked == true)
					{
						ViewColumn = m_selector.SelectColumn(this);
					}
					else if (IsChecked == false)
					{
						m_selector.UnselectColumn(this);
						ViewColumn = null;
					}
				}
			}
		}
	}
}
