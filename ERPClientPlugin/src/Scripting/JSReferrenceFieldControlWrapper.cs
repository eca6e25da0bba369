/*
 * Exposes a reference field to scripts: its read-only and edit state, the lookup grid's filter,
 * search, the first visible item and its actions, all backed by the wrapped reference property
 * model. When a read finds the caller off the dispatcher thread, it uses a blocking Invoke so that
 * a value can be returned. Writes are queued with BeginInvoke, except IsReadOnly, which waits for
 * the dispatcher. The actions bag is built at construction and rebuilt after the base Reload.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;
using Microsoft.ClearScript;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
	[NoDefaultScriptAccess]
	public class JSReferrenceFieldControlWrapper : JSFieldControlWrapper
	{
		internal JSReferrenceFieldControlWrapper(IDialogModel model, EntityReferencePropertyModelBase prop)
			: base(model, prop)
		{
			m_prop = prop;
			LoadActions();
		}

		internal EntityReferencePropertyModelBase ReferenceModel { get { return m_prop; } }

		/// <summary>
		/// Fills a bag that scripts can read but not write, so entries go in through
		/// SetPropertyNoCheck. Select actions get the filter-capable wrapper and all other actions
		/// get the plain one; a repeated action name replaces the earlier entry.
		/// </summary>
		void LoadActions()
		{
			var propertyBag = new PropertyBag(true);
			foreach (var a in m_prop.Actions)
			{
				if (a is SelectActionToolbarItemModel)
				{
					var sm = a as SelectActionToolbarItemModel;
					propertyBag.SetPropertyNoCheck(a.ActionName, new JSReferenceActionWrapperWithFilter(this, sm));
				}
				else
					propertyBag.SetPropertyNoCheck(a.ActionName, new JSReferenceActionWrapper(this, a));
			}
			Actions = propertyBag;
		}

		public override void Reload()
		{
			base.Reload();
			LoadActions();
		}

		/// <summary>
		/// Restores the default state: selectable and visible.
		/// </summary>
		[ScriptMember("reset")]
		public override void Reset()
		{
			base.Reset();
			IsReadOnly = false;
			IsVisible = true;
		}

		[ScriptMember("isReadOnly")]
		public override bool IsReadOnly
		{
			get
			{
				if (Dispatcher?.CheckAccess() == false)
					return Dispatcher.Invoke(() => m_prop.EditStateCommon == EntityReferencePropertyModelBase.EditState.IsReadOnly);
				return m_prop.EditStateCommon == EntityReferencePropertyModelBase.EditState.IsReadOnly;
			}

			// False sets AllowRefSelection rather than only clearing read-only, so it also drops
			// AllowRefEdit.
			set
			{
				var newValue = value;
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.Invoke(() => m_prop.EditStateClient = newValue ? EntityReferencePropertyModelBase.EditState.IsReadOnly : EntityReferencePropertyModelBase.EditState.AllowRefSelection);
				else
					m_prop.EditStateClient = newValue ? EntityReferencePropertyModelBase.EditState.IsReadOnly : EntityReferencePropertyModelBase.EditState.AllowRefSelection;
			}
		}

		/// <summary>
		/// True only with AllowRefEdit set and AllowRefSelection clear; a state carrying both flags
		/// reads as false.
		/// </summary>
		[ScriptMember("isReadOnlyEditable")]
		public bool IsReadOnlyEditable
		{
			[ScriptMember]
			get
			{
				if (Dispatcher?.CheckAccess() == false)
					return Dispatcher.Invoke(() => m_prop.EditStateCommon.HasFlag(EntityReferencePropertyModelBase.EditState.AllowRefEdit) && !m_prop.EditStateCommon.HasFlag(EntityReferencePropertyModelBase.EditState.AllowRefSelection));

				return m_prop.EditStateCommon.HasFlag(EntityReferencePropertyModelBase.EditState.AllowRefEdit) && !m_prop.EditStateCommon.HasFlag(EntityReferencePropertyModelBase.EditState.AllowRefSelection);
			}

			[ScriptMember]
			set
			{
				var newValue = value;
				Action<bool> action = (a) =>
				{
					m_prop.EditStateClient = a ? EntityReferencePropertyModelBase.EditState.AllowRefEdit : EntityReferencePropertyModelBase.EditState.AllowRefSelection;
				};
				// Off the dispatcher thread the change is queued, so an immediate read may still
				// show the old state.
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.BeginInvoke(new Action(() => action(newValue)));
				else
					action(newValue);
			}
		}

		[ScriptMember("showFilter")]
		public bool ShowFilter
		{
			[ScriptMember]
			get
			{
				if (Dispatcher?.CheckAccess() == false)
					return Dispatcher.Invoke(() => m_prop.GridModel.AllowFilter);

				return m_prop.GridModel.AllowFilter;
			}

			[ScriptMember]
			set
			{
				// The queued write is skipped if GridModel is null at the time it runs.
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.BeginInvoke(new Action(() =>
					{
						if (m_prop.GridModel != null)
							m_prop.GridModel.AllowFilter = value; ;
					}));
				else
					m_prop.GridModel.AllowFilter = value;
			}
		}

		[ScriptMember("filter")]
		public string Filter
		{
			[ScriptMember]
			get
			{
				if (Dispatcher?.CheckAccess() == false)
					return Dispatcher.Invoke(() => (m_prop.GridModel?.FilterCriteria)?.ToString() ?? string.Empty);

				return (m_prop.GridModel.FilterCriteria)?.ToString() ?? string.Empty;
			}

			[ScriptMember]
			set
			{
				// The string is parsed before any dispatch, so a malformed filter throws to the
				// script caller.
				var criteria = CriteriaOperator.Parse(value);
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.BeginInvoke(new Action(() =>
					{
						if (m_prop.GridModel != null)
						{
							m_prop.GridModel.DoNotSaveViewChanges = true;
							m_prop.GridModel.FilterCriteria = criteria;
						}
					}));
				else
				{
					m_prop.GridModel.DoNotSaveViewChanges = true;
							m_prop.GridModel.FilterCriteria = criteria;
				}
			}
		}

		[ScriptMember("actions")]
		public PropertyBag Actions { get; private set; }

		[ScriptMember("search")]
		public void Search(string query)
		{
			m_prop.Search(query);
		}

		/// <summary>
		/// Takes only the first visible item's projection. If that item lacks an int Id, the result
		/// is null even when later items have one, and an empty list also gives null.
		/// </summary>
		[ScriptMember("getFirstVisibleItemId")]
		public object GetFirstVisibleItemId()
		{
			var res = from item in m_prop.GetVisibleItems().Cast<IDictionary<string, object>>()
					  select item.ContainsKey(Constants.Id) && item[Constants.Id] is int
					  ? (int?)item[Constants.Id]
					  : null;
			return res.FirstOrDefault();
		}

		/// <summary>
		/// Yields data-row handles in visible order. An expanded group's children are already
		/// visible rows, so only collapsed groups are descended into. Example: visible rows
		/// [collapsed group holding rows 1 and 2; row 3] yield 1, 2, 3.
		/// </summary>
		IEnumerable<int> GetDataRowHandles(GridControl grid)
		{
			for (var i = 0; i < grid.VisibleRowCount; i++)
			{
				var handle = grid.GetRowHandleByVisibleIndex(i);
				if (grid.IsGroupRowHandle(handle))
				{
					if (!grid.IsGroupRowExpanded(handle))
						foreach (var childHandle in GetDataRowHandlesInGroup(grid, handle))
							yield return childHandle;

					continue;
				}
				yield return handle;
			}
		}

		/// <summary>
		/// Recurses through nested groups whatever their expanded state, yielding every data row
		/// beneath the group in child order.
		/// </summary>
		IEnumerable<int> GetDataRowHandlesInGroup(GridControl grid, int groupRowHandle)
		{
			for (var i = 0; i < grid.GetChildRowCount(groupRowHandle); i++)
			{
				var handle = grid.GetChildRowHandle(groupRowHandle, i);
				if (grid.IsGroupRowHandle(handle))
				{
					foreach (var childHandle in GetDataRowHandlesInGroup(grid, handle))
						yield return childHandle;
					continue;
				}
				yield return handle;
			}
		}

		private EntityReferencePropertyModelBase m_prop;
	}
}
