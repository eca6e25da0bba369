/*
 * Base view model for editing the column layout of a management table grid and showing a live
 * preview of its data. Columns are added and removed through the selector methods. Removed columns
 * that were not new are parked in DeleteDict, so adding them back restores their state and width.
 * UpdatePreview rebuilds the preview off the UI thread: it unbinds and disposes the old preview on
 * the dispatcher, builds a new queryable from the current columns and ExtFilter, then binds it
 * through the dispatcher. Subclasses supply the initial columns and configuration, and HasChanges
 * compares the current grid against them.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Common.Dynamic;
using MelnoTec.SME.GUI;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DevExpress.Xpf.Core.DataSources;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal abstract class MgmtEditViewModelBase : ERPGridModelBase, IMgmtTableColumnSelector
	{
		public MgmtCache ElementCache { get; private set; }
		/// <summary>
		/// Keyed by joined column path, or by field name for expression columns; holds only removed
		/// columns whose state was not Added.
		/// </summary>
		public Dictionary<string, ColumnInfoMgmtWrapper> DeleteDict { get; private set; }
		MgmtTableWrapperBase m_table;
		public MgmtTableWrapperBase Table => m_table;
		QueryableResult m_preview;
		/// <summary>
		/// m_updateLockObj serializes whole preview rebuilds, while m_previewLockObj guards
		/// swapping m_preview between the worker and the dispatcher.
		/// </summary>
		private object m_previewLockObj = new object();
		private readonly object m_updateLockObj = new object();
		public MgmtEditViewModelBase (Dispatcher dispatcher, MgmtCache elementCache) : base(elementCache.Addon, dispatcher)
		{
			ElementCache = elementCache;
			DeleteDict = new Dictionary<string, ColumnInfoMgmtWrapper>();
		}
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				try
				{
					// Errors from disposing the preview are swallowed so base disposal still runs.
					m_preview?.Dispose();
				}catch(Exception){}
				m_preview = null;
			}
			base.Dispose(disposing);
		}
		public virtual bool IsReadOnly => true;
		public bool IsLoaded { get => GetValue<bool>(); private set => SetValue(value); }
		public bool HasChanged { get => GetValue<bool>(); protected set => SetValue(value); }
		public ERPDataInfo TableDataInfo => ERPDataInfo.CreateFromTable(Table, true, null, true);
		/// <summary>
		/// The preview is refreshed only when the value really changed and Loaded has run; before
		/// that the filter is just stored and used by the first preview.
		/// </summary>
		public string ExtFilter { get => GetValue<string>(); set { if(SetValue(value) && IsLoaded) { UpdatePreview(); RaisePropertyChanged("CompiledFilter"); } } }
		public bool UserShowSumRow { get => GetValue<bool>(); set => SetValue(value); }
		public bool UserAllowGrouping { get => GetValue<bool>(); set => SetValue(value); }
		public bool UserAllowFilter { get => GetValue<bool>(); set => SetValue(value); }
		public bool UserAllowSearch { get => GetValue<bool>(); set => SetValue(value); }
		public void Loaded() {
			IsLoaded = true;
			UpdatePreview();
		}
		/// <summary>
		/// Maps the grid's selected column to its wrapper by FieldName; if none matches, the
		/// previous SelectedColumnWrapper is kept.
		/// </summary>
		protected override void SelectedColumnChanged()
		{
			if(SelectedColumn != null)
			{
				var colName = SelectedColumn.FieldName;
				var wrapper = GetColumnByName(colName);
				if(wrapper != null)
				{
					SelectedColumnWrapper = wrapper;
				}
			}
		}
		public ColumnInfoMgmtWrapper SelectedColumnWrapper { get => GetValue<ColumnInfoMgmtWrapper>(); private set => SetValue(value); }
		public IListSource DataSource { get => GetValue<IListSource>(); protected set => SetValue(value); }

		ListSourceDataSourceBase m_dataSource;

		/// <summary>
		/// Returns at once; the rebuild runs on a thread-pool thread.
		/// </summary>
		public void UpdatePreview()
		{
			ThreadPool.QueueUserWorkItem(o => UpdatePreviewInternal());
		}
		private void UpdatePreviewInternal()
		{
			lock (m_updateLockObj)
			{
				// Invoke is synchronous, so the grid is unbound from the old preview before it is
				// disposed and before a new one is built.
				HelperService.ThreadDispatcher.Invoke(() =>
				{
					DataSource = null;
					lock (m_previewLockObj)
					{
						try
						{
							m_preview?.Dispose();
						}
						catch (Exception) { }
						m_preview = null;
					}
				});
				// Without a table the grid is left unbound and empty.
				if (m_table == null) return;
				var preview = GetQueryable();
				lock (m_previewLockObj)
				{
					m_preview = preview;
				}
				if(preview != null)
				{
					// Binding is queued to the dispatcher because DataSource is UI-bound state;
					// SetDataSource rereads m_preview under the lock when it runs.
					HelperService.ThreadDispatcher.BeginInvoke(new Action(SetDataSource));
				}
			}
		}

		/// <summary>
		/// Builds the preview from the wrapper columns and ExtFilter. It then copies each matching
		/// preview column's FieldName and TableColumn back onto its wrapper, matching on
		/// TableColumnNames joined by dots, e.g. ["Customer","Name"] gives "Customer.Name".
		/// Exceptions are logged; the result is null if GetPreview threw, or the preview built so
		/// far if matching failed.
		/// </summary>
		public QueryableResult GetQueryable(bool oData = true)
		{
			MgmtViewPreview preview = null;
			try
			{
				var colInfos = GridColumns?
					.OfType<ColumnInfoMgmtWrapper>()
					.ToArray() ?? Array.Empty<ColumnInfoMgmtWrapper>();
				var columns = colInfos.Select(a => a.Column);

				preview = m_table.GetPreview(columns, ExtFilter, oData);
				foreach (var col in colInfos)
				{
					var updCol = preview.Columns.FirstOrDefault(precol => {
						// Preview columns without table column names, such as expressions, never
						// match a path.
						if (precol.TableColumnNames?.Any() != true) return false;
						return string.Join(".", precol.TableColumnNames) == col.ColumnPath;
					});
					if (updCol != null)
					{
						col.Column.FieldName = updCol.FieldName;
						col.Column.TableColumn = updCol.TableColumn;
						col.RaiseChanged();
					}
				}
			}catch(Exception ex)
			{
				Logging.WriteException(ex);
			}
			return preview;
		}
		private void SetDataSource()
		{
			try
			{
				// If a newer rebuild cleared m_preview in the meantime, nothing is bound.
				lock (m_previewLockObj)
				{
					if (m_preview != null)
					{
						m_dataSource = DataSourceHelpers.GetDataSource(m_preview);
						DataSource = m_dataSource.Data;
					}

				}
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
			}
		}

		/// <summary>
		/// Replaces the table and gives the selector a single root column; the preview is not
		/// refreshed here.
		/// </summary>
		protected void UpdateTable(MgmtTableWrapperBase table)
		{
			m_table = table;
			ColumnList = new[] { new MgmtTableColumnSelectorColumn(this, table) };
		}
		#region MgmtSelector
		#region IMgmtTableColumnSelector
		public bool IsSelected(MgmtTableColumnSelectorColumn column)
		{
			var colPath = string.Join(".", column.ColumnPath);
			return IsSelected(colPath);
		}

		public bool IsSelected(string colPath)
		{
			return GridColumns.OfType<ColumnInfoMgmtWrapper>().Any(a => a.ColumnPath == colPath);
		}

		public ColumnInfoMgmtWrapper GetColumnByPath(string colPath)
		{
			return GridColumns.OfType<ColumnInfoMgmtWrapper>().FirstOrDefault(a => a.ColumnPath == colPath);
		}

		public ColumnInfoMgmtWrapper GetColumnByName(string name)
		{
			return GridColumns
			 .OfType<ColumnInfoMgmtWrapper>()
			 .FirstOrDefault(a => a.Column.FieldName == name);
		}

		/// <summary>
		/// Adds an expression column keyed by field name unless one already exists. A new column
		/// gets width 120 and state Added unless it was removed earlier. No preview refresh is
		/// triggered.
		/// </summary>
		public void SelectExpressionColumn(string m_fieldName, string displayName) {
			if (GridColumns.OfType<ColumnInfoMgmtWrapper>().FirstOrDefault(a => a.FieldName == m_fieldName) is null)
			{
				var state = MgmtChangeState.Added;
				var widht = 120d;
				if (DeleteDict.ContainsKey(m_fieldName))
				{
					var col = DeleteDict[m_fieldName];
					state = col.Column.State;
					widht = col.Column.Width;
					DeleteDict.Remove(m_fieldName);
				}
				var viewColumn = new MgmtViewColumn()
				{
					Type = MgmtViewColumnType.Expression,
					DisplayName = displayName,
					Width = widht,
					SortOrder = SortOrder.None,
					State = state,
					FieldName = m_fieldName,
				};
				// When the grid is empty or no column is sorted, the new column becomes an
				// ascending sort.
				if (GridColumns.Count == 0 || GridColumns.All(a => a.ColumnState.SortOrder == DevExpress.Data.ColumnSortOrder.None))
				{
					if (viewColumn.SortOrder == SortOrder.None)
					{
						viewColumn.SortOrder = SortOrder.Ascending;
					}
				}
				GridColumns.Add(new ColumnInfoMgmtWrapper(Addon, null, viewColumn, GridColumns.Count));
			}
		
		}

		/// <summary>
		/// Returns the new column's FieldName, or null if the path is already selected or the
		/// column has no usable type. The rebuild runs on a task while a wait window is shown.
		/// </summary>
		public string SelectColumn(ERPTableColumnTreeItem item)
		{
			var colPath = item.ColumnName;
			if (GridColumns.OfType<ColumnInfoMgmtWrapper>().FirstOrDefault(a => a.ColumnPath == colPath) == null &&
				(item.Column != null && item.Column.Type != ERPDataType.Unknown))
			{
				var headerText = item.DisplayName;
				// Prefixes the display names of column ancestors, skipping system groups, e.g.
				// "Name" under "Customer" under a system group gives "Customer.Name"; the walk
				// stops at the first parent that is neither.
				var cur = item.ParentItem;
				while(cur != null && (cur.Column != null || cur.IsSystemGroup))
				{
					if (!cur.IsSystemGroup)
					{
						headerText = cur.DisplayName + "." + headerText;
					}
					cur = cur.ParentItem;
				}
				var state = MgmtChangeState.Added;
				var widht = 120d;
				if(DeleteDict.ContainsKey(colPath))
				{
					var col = DeleteDict[colPath];
					state = col.Column.State;
					widht = col.Column.Width;
					DeleteDict.Remove(colPath);
				}
				var viewColumn = item.Column.ToViewColumn(headerText, item.ColumnName.Split('.'), widht, SortOrder.None);
				viewColumn.State = state;
				if(GridColumns.Count == 0 || GridColumns.All(a => a.ColumnState.SortOrder == DevExpress.Data.ColumnSortOrder.None))
				{
					if(viewColumn.SortOrder == SortOrder.None)
					{
						viewColumn.SortOrder = SortOrder.Ascending;
					}
				}
				GridColumns.Add(new ColumnInfoMgmtWrapper(Addon, null, viewColumn, GridColumns.Count));
				var task = Task.Run(UpdatePreviewInternal);
				WaitWindow.Show(tr._("General.PleaseWaitWindow.PleaseWait"), task, HelperService);
				return viewColumn?.FieldName;
			}
			return null;
		}
		/// <summary>
		/// Returns the existing wrapper for the path, the newly added one, or null if the column is
		/// unusable; the preview refresh is queued without waiting.
		/// </summary>
		public ColumnInfoMgmtWrapper SelectColumn(MgmtTableColumnSelectorColumn column)
		{
			var colPath = string.Join(".", column.ColumnPath);
			var existingWrapper = GridColumns
				.OfType<ColumnInfoMgmtWrapper>()
				.FirstOrDefault(a => a.ColumnPath == colPath);
			if (existingWrapper == null && 
				(column.Column != null && column.Column.Type != ERPDataType.Unknown))
			{
				var headerText = column.DisplayName;
				var cur = column.Parent;
				while(cur != null && (cur.Column != null || cur.IsSystemGroup))
				{
					if (!cur.IsSystemGroup)
					{
						headerText = cur.DisplayName + "." + headerText;
					}
					cur = cur.Parent;
				}
				var state = MgmtChangeState.Added;
				var width = 120d;
				if(DeleteDict.ContainsKey(colPath))
				{
					var col = DeleteDict[colPath];
					state = col.Column.State;
					width = col.Column.Width;
					DeleteDict.Remove(colPath);
				}

				var viewColumn = column.Column.ToViewColumn(headerText, column.ColumnPath, width, SortOrder.None);
				viewColumn.State = state;
				if(GridColumns.Count == 0 || GridColumns.All(a => a.ColumnState.SortOrder == DevExpress.Data.ColumnSortOrder.None))
				{
					if(viewColumn.SortOrder == SortOrder.None)
					{
						viewColumn.SortOrder = SortOrder.Ascending;
					}
				}
				existingWrapper = new ColumnInfoMgmtWrapper(Addon, null, viewColumn, GridColumns.Count);
				GridColumns.Add(existingWrapper);
				UpdatePreview();
			}
			return existingWrapper;
		}
		public void UnselectColumn(MgmtTableColumnSelectorColumn column)
		{
			var colPath = string.Join(".", column.ColumnPath);
			var remCol = GridColumns
				.OfType<ColumnInfoMgmtWrapper>()
				.FirstOrDefault(a => a.ColumnPath == colPath);
			if(remCol != null)
			{
				GridColumns.Remove(remCol);
				// Added columns are dropped outright since they have no earlier state to restore.
				if(remCol.Column.State != MgmtChangeState.Added)
				{
					DeleteDict[colPath] = remCol;
				}
			}
		}
		public IEnumerable<MgmtTableColumnSelectorColumn> ColumnList { get => GetValue<IEnumerable<MgmtTableColumnSelectorColumn>>(); private set => SetValue(value); }
		#endregion
		#endregion
		#region InitialSetup
		protected abstract MgmtViewColumn[] InitialColumns { get; }
		protected abstract ERPViewConfiguration InitialConfig { get; }
		public abstract ERPDataInfo DataInfo { get; }
		/// <summary>
		/// Once a change is seen, HasChanged stays true and later calls return at once. Columns are
		/// compared in VisibleIndex order before the grid configuration is pulled and compared. Any
		/// exception reports no changes.
		/// </summary>
		public virtual bool HasChanges
		{
			get
			{
				try
				{
					if (HasChanged) return true;

					if (HasColumnsChanged(InitialColumns, GridColumns.OfType<ColumnInfoMgmtWrapper>().OrderBy(a => a.ColumnState.VisibleIndex).Select(a => a.Column).ToArray()))
					{
						HasChanged = true;
						return HasChanged;
					}

					PullGridConfiguration();
					var curCfg = ViewConfiguration.Configuration;
					var initCfg = InitialConfig;
					if (HasViewCfgChanged(curCfg, initCfg))
					{
						HasChanged = true;
					}

					return HasChanged;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
		private bool HasViewCfgChanged(ERPViewConfiguration a, ERPViewConfiguration b)
		{
			if (a.AllowFilter != b.AllowFilter ||
				a.AllowSearch != b.AllowSearch ||
				(a.Filter ?? string.Empty) != (b.Filter ?? string.Empty) ||
				a.FormatConditions != b.FormatConditions ||
				a.GroupCount != b.GroupCount ||
				a.ShowGroupBox != b.ShowGroupBox ||
				a.ShowPreview != b.ShowPreview ||
				a.ShowSummary != b.ShowSummary)
			{
				return true;
			}
            // A null array and an empty one differ here: null?.Any() is null while an empty array
            // gives false.
            if (a.Groups?.Any() != b.Groups?.Any())
            {
                return true;
            }
            if ((a?.Groups?.Length ?? 0) != (b?.Groups?.Length ?? 0))
			{
				return true;
			}
			// Groups are compared position by position, so the same groups in a different order
			// count as a change.
			for(int i = 0; i < a.Groups?.Length; i++)
			{
				if (a.Groups[i] != b.Groups[i])
				{
					return true;
				}
			}
            if (a.SummaryConfiguration?.Any() != b.SummaryConfiguration?.Any())
            {
                return true;
            }
            if ((a?.SummaryConfiguration?.Length ?? 0) != (b?.SummaryConfiguration?.Length ?? 0))
			{
				return true;
			}
			// Only Column, DisplayFormat, FieldName and Type of each summary entry are compared.
			for (int i = 0; i < a.SummaryConfiguration?.Length; i++)
			{
				var va = a.SummaryConfiguration[i];
				var vb = b.SummaryConfiguration[i];
				if(
					va.Column != vb.Column ||
					va.DisplayFormat != vb.DisplayFormat ||
					va.FieldName != vb.FieldName ||
					va.Type != vb.Type)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Order-sensitive: the arrays must match position by position on the listed properties;
		/// other properties such as State are not compared.
		/// </summary>
		private bool HasColumnsChanged(MgmtViewColumn[] a, MgmtViewColumn[] b)
		{
			if(a.Length != b.Length)
			{
				return true;
			}
			for(int i = 0; i < a.Count(); i++)
			{
				var va = a[i];
				var vb = b[i];
				if(
					va.DisplayName != vb.DisplayName ||
					va.FieldName != vb.FieldName ||
					va.SortOrder != vb.SortOrder ||
					va.Width != vb.Width ||
					va.Hidden != vb.Hidden ||
					va.ShowMemo != vb.ShowMemo ||
					va.AvailableExpression != vb.AvailableExpression
					)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
