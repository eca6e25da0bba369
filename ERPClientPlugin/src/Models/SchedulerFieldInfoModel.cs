/*
 * Binds one named scheduler field either to a free-form expression or to a table column, and keeps
 * the parent editor's grid columns and preview in step. Setting Expression selects a synthetic
 * column named "_expr_" plus the lowercased name. Clearing it falls back to the chosen table
 * column, reusing an already selected grid column where one exists. Tree item choices take this
 * path only while no expression is set. UpdateColumn writes the expression settings into the grid
 * column configuration and refreshes the preview once construction is over and the parent is
 * loaded.
 */
using System.Collections.Generic;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class SchedulerFieldInfoModel : ViewModelBase, ISelectColumnModel
	{
		private SchedulerFieldInfo m_info;
		private MgmtEditSchedulerInformationModel m_parent;
		private string m_name;
		private bool m_optional;
		private string m_fieldName;
		private ERPExpressionDataType m_exprType;
		/// <summary>
		/// True while the constructor runs, so the setters it triggers neither prune columns nor
		/// refresh the preview.
		/// </summary>
		private bool m_inInit;

		public SchedulerFieldInfoModel(string name, bool optional, MgmtEditSchedulerInformationModel parent, SchedulerFieldInfo info, ERPExpressionDataType exprType, params ERPDataType[] allowedTypes)
		{
			m_inInit = true;
			m_exprType = exprType;
			m_optional = optional;
			m_name = name;
			// For the name "Due", the synthetic expression column is "_expr_due".
			m_fieldName = "_expr_" + m_name.ToLower(); ;
			m_info = info;
			m_parent = parent;

			// Expression is assigned before TableColumnName, so ExpressionChanged sees no column
			// path yet; ViewColumnName is then restored from the stored info.
			Expression = m_info?.Expression;
			TableColumnName = m_info?.TableColumnPath;
			ViewColumnName = m_info?.ViewColumnName;

			ChildSelector = new TableColumnChildSelector(m_parent.ElementCache);

			// An empty allowedTypes list leaves AllowedTypes unset on the selector, while related,
			// image and label columns are excluded in every case.
			if (allowedTypes.Any())
			{
				ChildSelector.AllowedTypes = new HashSet<ERPDataType>();
				foreach (var type in allowedTypes)
				{
					ChildSelector.AllowedTypes.Add(type);
				}
			}

			ChildSelector.InvalidTypes = new HashSet<ERPDataType>();
			ChildSelector.InvalidTypes.Add(ERPDataType.Related);
			ChildSelector.InvalidTypes.Add(ERPDataType.Image);
			ChildSelector.InvalidTypes.Add(ERPDataType.Label);

			Table = m_parent.Table;

			m_inInit = false;
		}

		public bool IsReadOnly
		{
			get { return m_parent.Parent.IsReadOnly; }
		}

		/// <summary>
		/// Finds the parent's grid column by field name and returns its underlying view column, or
		/// null for an empty name or when no wrapper entry matches.
		/// </summary>
		private MgmtViewColumn GetColumn(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}

			var colMgmt = m_parent.Parent.GridColumns.FirstOrDefault(a => a.FieldName == name) as ColumnInfoMgmtWrapper;
			var col = colMgmt?.Column;
			if (col == null) return null;
			return col;
		}

		/// <summary>
		/// Only the expression branch changes the column: it stores the expression and its type as
		/// a numeric string, and keeps DateType only for date expressions.
		/// </summary>
		private void UpdateColumn()
		{
			//Forces the preview to update without reiniting whole preview
			RaisePropertyChanged(nameof(IsEnabled));
			MgmtViewColumn currentColumn = null;

			if (!string.IsNullOrEmpty(Expression))
			{
				currentColumn = GetColumn(m_fieldName);
				currentColumn.Type = MgmtViewColumnType.Expression;

				if (currentColumn.Configuration == null)
				{
					currentColumn.Configuration = new Dictionary<string, string>();
				}

				currentColumn.Configuration["Expr"] = Expression;
				currentColumn.Configuration["ExprType"] = m_exprType.ToString("d");

				if (m_exprType == ERPExpressionDataType.Date)
				{
					currentColumn.Configuration["DateType"] = ERPExpressionDateType.DateTime.ToString("d");
				}
				else if (currentColumn.Configuration.ContainsKey("DateType"))
				{
					currentColumn.Configuration.Remove("DateType");
				}
			}
			else if (!string.IsNullOrEmpty(ViewColumnName))
			{
				currentColumn = GetColumn(ViewColumnName);
			}

			if (!m_inInit && m_parent.Parent.IsLoaded)
			{
				m_parent.Parent.RemoveUnusedColumns();
				m_parent.Parent.UpdatePreview();
			}
		}
		public string ViewColumnName { get; set; }
		public bool CanBeExpression => true;
		public CustomFunctionCollection CustomFunctions { get { return m_parent.ElementCache?.Addon.CustomFunctions; } }
		public TableColumnChildSelector ChildSelector { get; private set; }
		public string TableColumnName
		{
			get { return GetValue<string>(); }
			set
			{
				if (SetValue(value))
				{
					RaisePropertyChanged(nameof(IsEnabled));
				}
			}
		}
		public string Expression
		{
			get { return GetValue<string>(); }
			set
			{
				if (SetValue(value))
				{
					ExpressionChanged();
				}
			}
		}

		/// <summary>
		/// Picks the view column: the expression column when an expression exists, none when there
		/// is neither an expression nor a table column, and otherwise the tree item's column or the
		/// column already selected for TableColumnName.
		/// </summary>
		private void ExpressionChanged()
		{
			if (!string.IsNullOrEmpty(Expression))
			{
				if (!m_parent.Parent.IsSelected(m_fieldName))
				{
					m_parent.Parent.SelectExpressionColumn(m_fieldName, m_name);
				}

				ViewColumnName = m_fieldName;
			}
			else if (string.IsNullOrEmpty(TableColumnName))
			{
				ViewColumnName = null;
			}
			else
			{
				ViewColumnName = SelectOrReuseColumn(TreeItem as ERPTableColumnTreeItem, TableColumnName);
			}

			//Forces the preview to update without reiniting whole preview
			RaisePropertyChanged(nameof(IsEnabled));
			UpdateColumn();
		}

		/// <summary>
		/// Only Expression and TableColumnName are compared with the stored info; ViewColumnName is
		/// derived from them and is not checked.
		/// </summary>
		public bool HasChanged
		{
			get
			{
				if (Expression != m_info?.Expression) return true;
				if (TableColumnName != m_info?.TableColumnPath) return true;

				return false;
			}
		}

		public bool IsEnabled => Table != null;
		public int Indent => 0;

		public string Name
		{
			get
			{
				// For a required field "Due" this yields "Due:*", and for an optional one "Due:".
				var name = $"{m_name}:";
				if (!m_optional)
				{
					name += "*";
				}

				return name;
			}
		}

		/// <summary>
		/// A required field becomes valid once either an expression or a table column path is set.
		/// </summary>
		public bool IsValid => m_optional || !string.IsNullOrEmpty(Expression) || !string.IsNullOrEmpty(TableColumnName);

		public ERPDataInfo DataInfo => m_parent.DataInfo;

		public MgmtFieldWrapperBase TableColumn { get { return GetValue<MgmtFieldWrapperBase>(); } set { SetValue(value); } }
		public MgmtTableWrapperBase Table { get { return GetValue<MgmtTableWrapperBase>(); } set { SetValue(value); } }
		public ERPTreeItem TreeItem
		{
			get { return GetValue<ERPTreeItem>(); }
			set
			{
				// Items that are not columns, and group columns that are not system groups, are
				// ignored and keep the current selection; null is accepted and clears it.
				if (value != null && !(value is ERPTableColumnTreeItem)) return;

				var ci = value as ERPTableColumnTreeItem;
				if (ci != null && !ci.IsSystemGroup && ci.Type == ERPDataType.Group) return;


				if (SetValue(ci))
				{
					ItemChanged(ci);
				}
			}
		}

		/// <summary>
		/// Selects the item's column, or reuses the column already selected for the path instead
		/// of adding a duplicate.
		/// </summary>
		private string SelectOrReuseColumn(ERPTableColumnTreeItem item, string path)
		{
			if (item != null && !m_parent.Parent.IsSelected(item.ColumnName))
			{
				return m_parent.Parent.SelectColumn(item);
			}
			return m_parent.Parent.GetColumnByPath(path)?.Column.FieldName;
		}

		/// <summary>
		/// A tree selection drives the view column only while no expression is set, because an
		/// expression takes precedence.
		/// </summary>
		private void ItemChanged(ERPTableColumnTreeItem item)
		{
			if (string.IsNullOrEmpty(Expression))
			{
				if (item != null)
				{
					ViewColumnName = SelectOrReuseColumn(item, item.ColumnName);
				}
				else
				{
					ViewColumnName = null;
				}

				UpdateColumn();
			}
		}

		public bool HasChildModels => false;
		public ObservableBindingList<MgmtEditSchedulerInformationModel> ChildModels
		{
			get { return GetValue<ObservableBindingList<MgmtEditSchedulerInformationModel>>(); }
			set
			{
				if (SetValue(value))
				{
					RaisePropertyChanged("ChildItems");
				}
			}
		}

		public SchedulerFieldInfo ToInfo()
		{
			return new SchedulerFieldInfo
			{
				Expression = Expression,
				TableColumnPath = TableColumnName,
				ViewColumnName = ViewColumnName
			};
		}
	}
}
