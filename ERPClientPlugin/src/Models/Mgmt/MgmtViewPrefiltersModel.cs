/*
 * Holds the editable list of prefilters for one view and its table. The constructor clones both,
 * wraps each stored prefilter in a MgmtViewPrefilterModel paired with its table field by
 * TableColumnId, and builds add-menu items for reference fields that have no prefilter yet. Lists
 * nested under a prefilter item forward their selection to the list above, so the whole tree
 * shares one selected prefilter. Adding and removing keep the menu in step and remember the names
 * of removed saved prefilters, and GetFilters emits deletion markers followed by every current
 * prefilter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Data.Printing.Native;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.PropertyGrid;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    internal class MgmtViewPrefiltersModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// List containing the item that owns this nested list; null for the top list.
        /// </summary>
        private MgmtViewPrefiltersModel m_parent;
        private IConfigEditParent m_configParent;
        /// <summary>
        /// Names of removed prefilters that had been saved; any entry makes HasChanges true, and
        /// each becomes a Deleted entry in GetFilters.
        /// </summary>
        private List<string> toDelete = new List<string>();

        public ObservableCollection<MgmtViewPrefilterModel> Filters { get; } = 
            new ObservableCollection<MgmtViewPrefilterModel>();

        public MgmtViewPrefiltersModel(MgmtViewPrefiltersModel parent, IConfigEditParent configParent, 
            MgmtView view, MgmtTableWrapperBase table, bool isReadOnly)
        {
            m_parent = parent;
            m_configParent = configParent;
            View = view.Clone(configParent.ElementCache.Addon.ERPConnection);
            Table = table.Clone();
            IsReadOnly = isReadOnly;

            if (view.Prefilters != null)
            {
                foreach (var p in view.Prefilters)
                {
                    // Each stored prefilter's TableColumnId is expected to match a table field,
                    // because the item reads the column's type in its constructor.
                    Filters.Add(new MgmtViewPrefilterModel(this, configParent, p, table.Fields.FirstOrDefault(a => a.Id == p.TableColumnId),
                        IsReadOnly));
                }
            }
            // Created before FillAddFilters, which clears and refills it.
            AddFilterItems = new ObservableBindingList<BarItem>();
            FillAddFilters();
            // Selects the first prefilter or null; in a nested list this writes through to the top
            // list, whose own constructor sets its selection again at its end.
            SelectedFilter = Filters.FirstOrDefault();
        }
        public bool IsReadOnly { get; }
        public MgmtView View { get; private set; }
        public MgmtTableWrapperBase Table { get; private set; }
        /// <summary>
        /// Getter and setter walk up m_parent to the top list, so only the top list stores a value.
        /// </summary>
        public MgmtViewPrefilterModel SelectedFilter
        {
            get
            {
                if (m_parent != null)
                {
                    return m_parent.SelectedFilter;
                }
                return GetValue<MgmtViewPrefilterModel>();
            }
            set
            {
                if (m_parent != null)
                {
                    m_parent.SelectedFilter = value;
                    return;
                }
                SetValue(value);
            }
        }

        public bool HasChanges
        {
            get
            {
                if (toDelete.Count > 0)
                {
                    return true;
                }
                if (HasOrderChanged(Filters, View?.Prefilters))
                {
                    return true;
                }
                return Filters.Any(a => a.HasChanges);
            }
        }

        /// <summary>
        /// Names are compared position by position, so reordering counts as a change: stored [A, B]
        /// against current [B, A] gives true. A null on either side also counts as changed, so a
        /// view without a Prefilters array always reports changes.
        /// </summary>
        private bool HasOrderChanged(IList<MgmtViewPrefilterModel> a, IList<MgmtViewPrefilter> b)
        {
            if (a == null || b == null)
            {
                return true;
            }
            if (a.Count() != b.Count())
            {
                return true;
            }
            for (int i = 0; i < a.Count(); i++)
            {
                if (a[i].Name != b[i].Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When nothing changed, the cloned view's own array is returned as is. Otherwise deletion
        /// markers come first, then each current item's GetFilter in list order: removing saved X
        /// and keeping unchanged Y gives [X Deleted, Y Unmodified].
        /// </summary>
        public MgmtViewPrefilter[] GetFilters()
        {
            if (!HasChanges)
            {
                return View.Prefilters;
            }

            List<MgmtViewPrefilter> result = new List<MgmtViewPrefilter>();
            foreach (var d in toDelete)
            {
                result.Add(new MgmtViewPrefilter()
                {
                    Name = d,
                    State = MgmtChangeState.Deleted
                });
            }
            foreach (var f in Filters)
            {
                result.Add(f.GetFilter());
            }
            return result.ToArray();
        }

        #region AddAction
        public bool CanAddAction => !IsReadOnly && AddFilterItems.Count > 0;

        public ObservableBindingList<BarItem> AddFilterItems
        {
            get => GetValue<ObservableBindingList<BarItem>>();
            set => SetValue(value);
        }

        /// <summary>
        /// Rebuilds the menu from scratch with one item per reference field that no current
        /// prefilter uses; each item's command captures its own column.
        /// </summary>
        private void FillAddFilters()
        {
            AddFilterItems.Clear();
            // Every listed prefilter must have a non-null Column here.
            var existingColumnIds = new HashSet<int>(Filters.Select(a => a.Column.Id));
            foreach (var column in Table.Fields)
            {
                if (column.Type != ERPDataType.Reference)
                {
                    continue;
                }
                if (existingColumnIds.Contains(column.Id))
                {
                    continue;
                }

                AddFilterItems.Add(new BarButtonItem()
                {
                    Content = tr._("Filter '{0}' hinzufügen", column.DisplayName),
                    Command = new DevExpress.Mvvm.DelegateCommand(() => AddFilter(column), true)
                });
            }
        }

        /// <summary>
        /// Creates a New prefilter named after the column. For a table reference it also builds a
        /// New filter view whose columns, all marked New, are the referenced table's fields except
        /// references, images and system fields, with no actions and an empty view configuration;
        /// interface references get no filter view.
        /// </summary>
        private void AddFilter(MgmtFieldWrapperBase column)
        {
            MgmtViewPrefilter prefilter = new MgmtViewPrefilter();

            prefilter.State = MgmtChangeState.New;
            prefilter.DisplayName = column.DisplayName;
            prefilter.TableColumnId = column.Id;
            if (column.ReferencedInterfaceId == null)
            {
                prefilter.FilterView = new MelnoTec.ERP.Connection.MgmtView();
                prefilter.FilterView.State = MgmtChangeState.New;
                prefilter.FilterView.Columns = column.ReferencedTable.Fields.Where(a => a.Type != ERPDataType.Reference &&
                    a.Type != ERPDataType.Image && !a.IsSystemField).Select(a => a.ToViewColumn(null, null))
                    .ToArray();
                foreach (var v in prefilter.FilterView.Columns)
                {
                    v.State = MgmtChangeState.New;
                }
                prefilter.FilterView.ApplicationId = column.ReferencedTable.ApplicationId;
                prefilter.FilterView.Actions = new MgmtViewAction[0];
                column.ReferencedTable.SetTable(prefilter.FilterView);
                prefilter.FilterView.ViewConfig = new ERPViewConfiguration()
                {
                };
            }
            var filter = new MgmtViewPrefilterModel(this, m_configParent, prefilter, column, IsReadOnly);
            Filters.Add(filter);
            // Rebuilding after the add removes this column from the menu before the new prefilter
            // is selected.
            FillAddFilters();
            SelectedFilter = filter;
        }
        #endregion

        public void RemoveFilter(MgmtViewPrefilterModel filter)
        {
            if (filter == null)
            {
                return;
            }
            // Only prefilters with a name are recorded for deletion; unsaved ones simply
            // disappear.
            if (!string.IsNullOrEmpty(filter.Name))
            {
                toDelete.Add(filter.Name);
            }
            // Selection moves to the previous item, or to the new first item when the first is
            // removed: removing C from [A, B, C] selects B, and removing A from [A, B] selects B.
            // Removing the only item leaves the selection as it was.
            int newIdx = Filters.IndexOf(filter);
            if (newIdx > 0)
            {
                --newIdx;
            }
            Filters.Remove(filter);
            if (newIdx >= 0 && newIdx < Filters.Count)
            {
                SelectedFilter = Filters[newIdx];
            }
            // The column of the removed prefilter becomes available in the add menu again.
            FillAddFilters();
        }
    }
}
