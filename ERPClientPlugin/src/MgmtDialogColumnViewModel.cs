/*
 * Edits the column set and general grid options of one management view and turns those edits back
 * into a MgmtView. UpdateData keeps one set of column clones as the baseline and wraps a second
 * set for the grid. It listens weakly for collection and column changes and copies the saved grid
 * flags into the user properties. HasChanges compares these against the saved configuration, and
 * GetView builds a cloned view whose column and view states reflect the edits.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using DevExpress.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Diese ViewModel-Klasse ist stellt die Spalten-Konfiguration im Management-Editor sowie die Allgemeinen Konfigurations-Elemente im Dialog-Editor dar.
    /// </summary>
    internal class MgmtDialogColumnViewModel : MgmtEditViewModelBase
    {
        /// <summary>
        /// Saved configuration; HasChanges compares the User* flags against it.
        /// </summary>
        private ERPViewConfiguration m_viewConfig = null;
        /// <summary>
        /// Clone of the saved configuration with forced grid flags, used to build ViewConfiguration
        /// and returned as InitialConfig.
        /// </summary>
        private ERPViewConfiguration m_initialConfig = null;
        /// <summary>
        /// Baseline column clones returned as InitialColumns; the grid edits separate clones.
        /// </summary>
        private MgmtViewColumn[] m_columns = null;
        private bool m_isReadOnly = false;
        private bool m_isExtRef = false;
        private Models.ConfigModelBase m_parent = null;

        public MgmtDialogColumnViewModel(Dispatcher dispatcher, MgmtCache elementCache, MgmtTableWrapperBase table,
            ERPViewConfiguration viewConfig, MgmtViewColumn[] columns,
            bool isReadOnly, bool isExtRef, bool hasExtFilter, Models.ConfigModelBase parent) : base(dispatcher, elementCache)
        {
            m_parent = parent;
            m_isReadOnly = isReadOnly;
            m_isExtRef = isExtRef;
            HasExtFilter = hasExtFilter;
            UpdateData(table, viewConfig, columns);
        }

        public int ApplicationId
        {
            get { return m_parent.ApplicationId; }
        }

        public override ERPDataInfo DataInfo
        {
            get { return m_parent.DataInfo; }
        }

        private void UpdateData(MgmtTableWrapperBase table, ERPViewConfiguration viewConfig, MgmtViewColumn[] columns)
        {   
            m_viewConfig = viewConfig;
            this.m_columns = columns.Select(a => a.Clone(Addon.ERPConnection)).ToArray();

            // When GridColumns already exists, the handlers on the previous collection and its
            // columns are detached before it is replaced, so they stop reporting into this view
            // model.
            if (GridColumns != null)
            {
                System.Windows.WeakEventManager<ObservableCollection<IColumnInfo>, NotifyCollectionChangedEventArgs>.RemoveHandler(
                    GridColumns, nameof(INotifyCollectionChanged.CollectionChanged), Columns_CollectionChanged);
                GridColumns.CollectionChanged -= Columns_CollectionChanged;
                foreach (var col in GridColumns.OfType<ColumnInfoMgmtWrapper>())
                {
                    System.Windows.WeakEventManager<MgmtViewColumn, PropertyChangedEventArgs>.RemoveHandler(
                        col.Column, nameof(INotifyPropertyChanged.PropertyChanged), Column_PropertyChanged);
                }
            }

            // If no column has a sort order, the first one is sorted ascending: three Unspecified
            // columns give column 0 Ascending, while one sorted column leaves all unchanged. This
            // runs before the wrappers are built, so both baseline and grid see it.
            if(m_columns.Length > 0)
            {
                if(m_columns.All(a => a.SortOrder == SortOrder.Unspecified))
                {
                    m_columns[0].SortOrder = SortOrder.Ascending;
                }
            }

            // Each wrapper gets its own Clone of the column plus its index in m_columns.
            GridColumns = new ObservableCollection<IColumnInfo>(m_columns.Select((a, i) => 
            new ColumnInfoMgmtWrapper(Addon, viewConfig, a.Clone(Addon.ERPConnection), i)));
            UpdateTable(table);

            // Handlers are attached only after UpdateTable, on the new collection and on each
            // wrapped column.
            System.Windows.WeakEventManager<ObservableCollection<IColumnInfo>, NotifyCollectionChangedEventArgs>.AddHandler(
                GridColumns, nameof(INotifyCollectionChanged.CollectionChanged), Columns_CollectionChanged);
            foreach (var col in GridColumns.OfType<ColumnInfoMgmtWrapper>())
            {
                System.Windows.WeakEventManager<MgmtViewColumn, PropertyChangedEventArgs>.AddHandler(
                    col.Column, nameof(INotifyPropertyChanged.PropertyChanged), Column_PropertyChanged);
            }

            // The user flags start from the saved configuration, but the grid is built from
            // m_initialConfig with forced flags: filter on, search off, summary only when
            // m_isExtRef is set, group box off.
            UserShowSumRow = this.m_viewConfig.ShowSummary;
            UserAllowFilter = this.m_viewConfig.AllowFilter;
            UserAllowSearch = this.m_viewConfig.AllowSearch;
            UserAllowGrouping = this.m_viewConfig.ShowGroupBox;
            ExtFilter = this.m_viewConfig.DatabaseFilter;
            m_initialConfig = m_viewConfig.Clone(Addon.ERPConnection);
            m_initialConfig.AllowFilter = true;
            m_initialConfig.AllowSearch = false;
            m_initialConfig.ShowSummary = m_isExtRef;
            m_initialConfig.ShowGroupBox = false;
            ViewConfiguration = ViewConverter.CreateViewConfiguration(m_initialConfig, GridColumns);

            PushViewConfiguration();
            // Cleared after the configuration is pushed, so a freshly loaded view starts
            // unmodified.
            HasChanged = false;
        }

    /// <summary>
    /// Event der aufgetreten, wenn sich die Ansichts-Konfiguration geändert hat.
    /// </summary>
        public void ViewConfigChanged()
        {
            RaisePropertyChanged();
        }

        /// <summary>
        /// Ignored until IsLoaded is set. A State change raises only when at least one grid column
        /// is sorted; any other property change always raises.
        /// </summary>
        void Column_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsLoaded)
            {
                if (e.PropertyName == "State")
                {
                    if (GridColumns != null)
                    {
                        if (GridColumns.Any(a => a.ColumnState.SortOrder != DevExpress.Data.ColumnSortOrder.None))
                        {
                            RaisePropertyChanged();
                        }
                    }
                }
                else
                {
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Any differing flag counts as a change. The external filter is compared only when
        /// HasExtFilter is set, with null treated as empty, so null equals "". Otherwise the base
        /// class decides.
        /// </summary>
        public override bool HasChanges
        {
            get
            {
                if (UserAllowFilter != m_viewConfig.AllowFilter)
                {
                    return true;
                }
                if (UserAllowGrouping != m_viewConfig.ShowGroupBox)
                {
                    return true;
                }
                if (UserAllowSearch != m_viewConfig.AllowSearch)
                {
                    return true;
                }
                if (UserShowSumRow != m_viewConfig.ShowSummary)
                {
                    return true;
                }
                if (HasExtFilter)
                {
                    if ((ExtFilter ?? string.Empty) != (InitialConfig.DatabaseFilter ?? string.Empty))
                    {
                        return true;
                    }
                }
                return base.HasChanges;
            }
        }

        /// <summary>
        /// Any add, remove, move or reset of grid columns marks the model changed.
        /// </summary>
        void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HasChanged = true;
        }

        public MgmtView GetView(MgmtView baseView, MgmtViewActionsModelBase actionModel)
        {
            var view = baseView.Clone(Addon.ERPConnection);
            // Without an action model, the view gets an empty action array.
            var actions = (actionModel?.GetActions())?.ToArray() ?? Array.Empty<MgmtViewAction>();
            view.Actions = actions;
            // Columns are taken in visible order. A column whose non-empty field name already
            // exists in the base view becomes Changed; every other column, including one without a
            // field name, becomes New.
            var cols = GridColumns.OfType<ColumnInfoMgmtWrapper>().OrderBy(a => a.ColumnState.VisibleIndex).Select(a => a.Column).ToList();
            foreach (var item in cols)
            {
                if (!string.IsNullOrEmpty(item.FieldName) && view.Columns.Any(a => a.FieldName == item.FieldName))
                {
                    item.State = MgmtChangeState.Changed;
                }
                else
                {
                    item.State = MgmtChangeState.New;
                }
            }
            // Deleted columns are appended only when the base view is not New; for a new view they
            // are dropped.
            if (baseView.State != MgmtChangeState.New)
            {
                foreach (var item in DeleteDict.Values.Select(a => a.Column))
                {
                    item.State = MgmtChangeState.Deleted;
                    cols.Add(item);
                }
            }

            // Grid state is pulled before Configuration is cloned, and the user flags then
            // overwrite the forced flags of m_initialConfig.
            PullGridConfiguration();
            view.ViewConfig = ViewConfiguration.Configuration.Clone(Addon.ERPConnection);
            view.ViewConfig.AllowFilter = UserAllowFilter;
            view.ViewConfig.AllowSearch = UserAllowSearch;
            view.ViewConfig.ShowGroupBox = UserAllowGrouping;
            view.ViewConfig.ShowSummary = UserShowSumRow;
            if ((view.ViewConfig.DatabaseFilter ?? string.Empty) != ExtFilter)
            {
                view.ViewConfig.DatabaseFilter = ExtFilter;
            }
            view.Columns = cols.ToArray();

            // Only an Unchanged view is promoted to Changed; any other state stays as it is.
            if(HasChanges || actionModel?.HasChanges == true || actions.Any(a => a.State != MgmtChangeState.Unchanged))
            {
                if(view.State == MgmtChangeState.Unchanged)
                {
                    view.State = MgmtChangeState.Changed;
                }
            }

            return view;
        }

        protected override MgmtViewColumn[] InitialColumns
        {
            get { return m_columns; }
        }

        protected override ERPViewConfiguration InitialConfig
        {
            get { return m_initialConfig; }
        }

        public override bool IsReadOnly
        {
            get { return m_isReadOnly; }
        }

        public bool HasExtFilter { get; }
    }
}
