/*
 * Drives a pivot grid bound to one server view. The constructor records the view, the filter and
 * the save options, then calls Reload. Reload fetches the current view definition, switches to the
 * dispatcher thread, restores a layout, builds column wrappers and creates a server-mode data
 * source. Setting View rebuilds the prefilter models, and a prefilter change runs ApplyPrefilters
 * on a background task to fetch filtered view actions and rebuild the data source. Connection
 * notifications for the view record a change time, which HasDataChanges compares with the last
 * ReloadDataSource. DeepDive opens, or reuses, a second window filtered to one grid cell.
 */
using MelnoTec.Common;
using DevExpress.Mvvm;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
    internal class PivotWindowViewModel : PivotViewModelBase, IPrefilterModelParent
    {
        public PivotWindowViewModel(ConnectionAddon addon, System.Windows.Threading.Dispatcher dispatcher,
            ERPView view, string filter = null, string stateId = null, bool loadViewConfig = true, bool saveViewConfig = true, ERPViewActions prefilterActions = null)
            : base(addon, dispatcher)
        {
            this.ServerFilter = filter;
            // Dispose removes this handler; until then the event source keeps a reference to this
            // model.
            Helper.MelveVo.ResetConfig += MelveVo_ResetConfig;
            m_view = view;
            m_stateId = stateId;
            m_loadState = loadViewConfig;
            // The parameter is stored inverted; OnLeaving reads DoNotSaveViewChanges to decide
            // whether to write the layout back.
            this.DoNotSaveViewChanges = !saveViewConfig;
            this.FilteredViewActions = prefilterActions;
            this.ShowPrefilter = true;

            // m_view must be assigned before this call, because Reload asks the connection for the
            // view by m_view.Id.
            this.Reload();

            // Registered through WeakEventManager, so the connection does not keep this model
            // alive; Dispose still removes the handler.
            WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(this.Addon.ERPConnection, nameof(this.Addon.ERPConnection.Notifications), ERPConnectionNotifications);

            // The returned lock is kept until Dispose, which disposes it.
            m_viewChangeLock = this.Addon.ERPConnection.RequestViewNotifications(new[] { view.Actions.ViewRef });
            // Each model gets its own identifier, so DeepDive only reuses a window that this model
            // opened.
            m_diveIdent = "DEEPDIVE_" + Guid.NewGuid().ToString();
        }

        #region Properties

        public List<ToolbarItemModel> ToolbarActions => null;
        public bool DoNotSaveViewChanges { get { return this.GetValue<bool>(); } set { this.SetValue(value); } }

        public string ServerFilter { get { return this.GetValue<string>(); } set { this.SetValue(value); } }

        public PrefilterModel[] Prefilters { get { return this.GetValue<PrefilterModel[]>(); } protected set { this.SetValue(value); } }
        public bool ShowPrefilter { get { return this.GetValue<bool>(); } set { this.SetValue(value); } }
        public ERPViewActions FilteredViewActions { get { return this.GetValue<ERPViewActions>(); } protected set { this.SetValue(value); } }
        /// <summary>
        /// Once prefilters are applied, the filtered actions take precedence over the view's own
        /// actions; UpdateDataSource queries with this ViewRef.
        /// </summary>
        public ERPViewActions ViewActions => this.FilteredViewActions ?? this.View?.Actions;

        public ERPView View
        {
            get
            {
                return this.GetValue<ERPView>();
            }
            protected set
            {
                // Prefilters are rebuilt only for a non-null view. Setting null, as the reset
                // handler does, leaves the old Prefilters in place.
                lock (this.LockObject)
                {
                    this.SetValue(value);

                    if (this.View != null)
                    {
                        this.ViewChanged();
                    }
                }
            }
        }
        #endregion

        #region Notifications

        private void ERPConnectionNotifications(object sender, NotificationEventArgs e)
        {
            // Only ViewData notifications whose "ViewRef" value equals this view's ref, compared
            // as strings, are relevant.
            if (e.Notifications.Any(n => n.Values.ContainsKey("ViewRef") && n.Values["ViewRef"] == m_view.Actions.ViewRef.ToString() && n.Type == NotificationType.ViewData))
            {
                DateTime? lastChange = null;

                // Keeps the latest timestamp and skips entries without one. For example,
                // timestamps 10:00, 09:00 and 10:05 give lastChange 10:05.
                foreach (var change in e.Notifications.Where(n => n.Values.ContainsKey("ViewRef") && n.Values["ViewRef"] == m_view.Actions.ViewRef.ToString() && n.Type == NotificationType.ViewData && n.Timestamp != null))
                {
                    if (lastChange != null)
                    {
                        if (!(lastChange.Value < change.Timestamp))
                        {
                            continue;
                        }
                    }

                    lastChange = change.Timestamp;
                }

                // If every matching notification lacked a timestamp, the current time is recorded.
                // Otherwise a change is recorded only when it is later than the last reload, which
                // makes HasDataChanges true.
                if (lastChange == null || lastChange.Value > m_lastReload)
                {
                    m_lastChange = lastChange ?? DateTime.Now;
                }
            }
        }
        #endregion

        protected void ViewChanged()
        {
            // A null or empty prefilter list clears Prefilters. Otherwise each entry becomes a
            // PrefilterModel.
            if (this.View.Info.Prefilters?.Length > 0)
            {
                this.Prefilters = this.View.Info.Prefilters
                    .Select(p => this.CreatePrefilterModel(p))
                    .ToArray();
            }
            else
            {
                this.Prefilters = null;
            }
        }

        private void MelveVo_ResetConfig(object sender, EventArgs e)
        {
            // Clearing View first makes ReloadInternal skip OnLeaving, so the current layout is
            // not saved back before the reload.
            this.View = null;
            this.Reload();
        }

        #region IDisposable

        private ERPView m_view;
        private EntryLock m_viewChangeLock;
        private DateTime m_viewTimestamp = DateTime.MinValue;
        private string m_diveIdent;
        private string m_stateId;
        private bool m_loadState;
        private bool disposedValue;
        private DateTime m_lastReload = DateTime.MinValue;
        private DateTime m_lastChange = DateTime.MinValue;

        /// <summary>
        /// Handlers and the lock are released only when the first call has disposing set to true.
        /// disposedValue is set on every call, so any later call does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.DataSource = null;
                    Helper.MelveVo.ResetConfig -= MelveVo_ResetConfig;
                    WeakEventManager<ERPConnection, NotificationEventArgs>.RemoveHandler(this.Addon.ERPConnection, nameof(this.Addon.ERPConnection.Notifications), ERPConnectionNotifications);
                    m_viewChangeLock?.Dispose();
                    m_viewChangeLock = null;
                }
            }

            this.disposedValue = true;
        }
        #endregion

        public override void DeepDive(int column, int row)
        {
            // Deep dive works only with a server-mode data source and an attached grid; otherwise
            // the method returns without action.
            if (!(this.DataSource is ERPPivotServerModeDataSource ds) || this.PivotGridControl == null)
            {
                return;
            }

            //Filter
            var filter = ds.CalculateFilter(this.PivotGridControl.GridData.VisualItemsState, column, row);

            //add total filter to dive
            if (!string.IsNullOrEmpty(this.ServerFilter))
            {
                // The window's own server filter is ANDed in, so the dive shows a subset of what
                // this window shows.
                filter = DevExpress.Data.Filtering.CriteriaOperator.And(filter, DevExpress.Data.Filtering.CriteriaOperator.Parse(this.ServerFilter));
            }

            if (filter != null)
            {
                Dictionary<string, string> prefilterState = null;

                if (this.Prefilters != null)
                {
                    prefilterState = new Dictionary<string, string>();
                    // The current prefilter values are collected so that the dive window opens
                    // with the same prefilters.
                    PrefilterModel.GetFilterValues(this.Prefilters, string.Empty, prefilterState);
                }

                // A window created earlier with this model's dive identifier is reused if it is
                // idle.
                ViewWindowModel existing = ViewWindow.FindIdleWindow(this.Addon, m_diveIdent);

                if (existing != null)
                {
                    // Blocks the calling thread until the reused window has finished loading, so
                    // its Model can be updated.
                    existing.WaitLoadTask().Wait();

                    if (existing.Model != null)
                    {
                        existing.Model.ServerFilter = filter.ToString();
                        existing.Model.ApplyPrefilters(prefilterState);
                        existing.Model.Reload();
                    }
                    existing.ParentWindow.Activate();
                }
                else
                {
                    // Otherwise a new window is created inside the ShowAppWindow callback.
                    // RestoreId is set to the dive identifier, so FindIdleWindow can find it next
                    // time. The filter bar, prefilters and config saving are turned off.
                    Helper.MelveVo.ShowAppWindow(this.HelperService?.Id, (a) =>
                    {
                        var def = this.Addon.ERPConnection.GetViewGroupPath(this.View.Id, out var application);
                        // The title is the first entry of the view's group path, or the view name
                        // when there is no path.
                        var groupName = def?.FirstOrDefault()?.DisplayName ?? this.View.Name;
                        var icon = application?.RootViewGroup?.IconName;

                        ViewWindowParams viewWindowCreationParameter = new ViewWindowParams()
                        {
                            DisplayName = groupName,
                            IconName = icon,
                            RestoreId = m_diveIdent,
                            RestoreParam = string.Empty,
                            ShowFilter = false,
                            Filter = filter.ToString(),
                            SaveConfig = false,
                            ShowPrefilter = false,
                            PrefilterState = prefilterState
                        };

                        existing = ViewWindow.CreateViewWindow(this.Addon, this.View.ApplicationId, this.View.Id, viewWindowCreationParameter, a);

                        return existing.AppWindow;
                    });
                }
            }
        }

        public void Reload()
        {
            try
            {
                // The view is fetched on the calling thread. First throws when nothing is
                // returned, and the catch below logs and reports that error.
                var tmpView = this.Addon.ERPConnection.GetViews(new[] { m_view.Id }).First();

                // ReloadInternal touches bound properties and the grid, so it runs on the
                // dispatcher thread. Invoke waits for it to finish.
                if (this.Dispatcher?.CheckAccess() == false)
                {
                    this.Dispatcher.Invoke(() => this.ReloadInternal(tmpView));
                }
                else
                {
                    this.ReloadInternal(tmpView);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                PrintError(tr._("PivotForm.Load.Error {0}", ex.Message));
            }
            finally
            {
                ShowLoading = false;

            }
        }

        private void ReloadInternal(ERPView tmpView)
        {
            try
            {
                this.ShowLoading = true;

                // Saves the current layout before replacing it. This is skipped on the first load,
                // because View is still null then.
                if (this.View != null)
                {
                    this.OnLeaving();
                }

                m_viewTimestamp = tmpView.Timestamp;

                PivotState state = null;

                // Layout precedence: with a state id, the shared configuration is searched first,
                // then the user configuration. Without one, and only if loading is enabled, the
                // last saved layout for this server URI and view id is used. Otherwise state stays
                // null.
                if (m_stateId != null)
                {
                    state = this.m_view.GetPivotConfiguration()?.Views?.FirstOrDefault(a => a.Id == m_stateId)?.Configuration;
                    if (state == null)
                    {
                        state = this.m_view.GetPivotUserConfiguration()?.Views?.FirstOrDefault(a => a.Id == m_stateId)?.Configuration;
                    }
                }
                else if (this.m_loadState)
                {
                    state = ConfigHelper.GetPivot(this.Addon.Connection.URI.ToString(), tmpView.Id.ToString())?.State;
                }

                // Columns flagged Unavailable or Hidden are dropped, and the index counts only the
                // kept columns. For example, A(None), B(Hidden), C(None) give A index 0 and C
                // index 1.
                var columns = tmpView.Info.ViewColumns
                    .Where(a => (a.State & (ColumnState.Unavailable | ColumnState.Hidden)) == ColumnState.None)
                    .Select((a, i) => new ColumnInfoServerWrapper(this.Addon, tmpView.Info.Configuration, a, i)).ToList();

                this.State = state.InitializeFrom(columns);

                // m_view is what notification filtering, ApplyPrefilters and OnLeaving read.
                // Assigning View afterwards rebuilds the prefilter models from the fresh
                // definition.
                m_view = tmpView;
                this.View = tmpView;

                this.SyncStateToGrid();
                this.UpdateDataSource();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                PrintError(tr._("PivotForm.Load.Error {0}", ex.Message));
            }
            finally
            {
                this.ShowLoading = false;

            }
        }

        private void UpdateDataSource()
        {
            // The query is built on the calling thread, which can be a background task from
            // ChildValueChanged. The data source itself is assigned later, asynchronously, on the
            // dispatcher.
            var queryableResult = this.Addon.ERPConnection.GetViewQuerable(this.View.Info, this.ViewActions.ViewRef, this.ServerFilter);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.DataSource = new ERPPivotServerModeDataSource(queryableResult.Queryable);
            }));
        }

        public bool HasDataChanges
        {
            // Both times start at DateTime.MinValue, so this is false until a notification records
            // a change after the last reload.
            get { return this.m_lastReload < this.m_lastChange; }
        }

        public void ReloadDataSource()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The reload time is recorded before the grid reload starts. A notification
                    // arriving during the reload therefore still counts as a change.
                    m_lastReload = DateTime.Now;

                    if (this.DataSource is ERPPivotServerModeDataSource)
                    {
                        this.PivotGridControl?.ReloadDataAsync();
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    this.HelperService.ShowMessage(ex.Message, tr._("PivotForm.Load.ErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }));
        }

        public void OnLeaving()
        {
            // Layouts opened by a state id are never written back, so a shared or named
            // configuration is not overwritten by browsing. Nor is anything written when the
            // window was opened with saveViewConfig false.
            if (!string.IsNullOrEmpty(m_stateId) || this.DoNotSaveViewChanges)
            {
                return;
            }

            try
            {
                // The grid layout is copied into State, then a clone is saved under the same
                // server URI and view id that ReloadInternal reads.
                this.SyncStateFromGrid();

                PivotViewState st = new PivotViewState
                {
                    ServerURI = this.Addon.Connection.URI.ToString(),
                    ViewID = m_view.Id.ToString(),
                    State = this.State.Clone()
                };
                ConfigHelper.SavePivot(st);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        public void ChildValueChanged(PrefilterModel child, Dictionary<string, string> values)
        {
            // Values from the changed child are merged with those of every other prefilter before
            // they are applied. This requires Prefilters to be non-null.
            PrefilterModel.GetFilterValues(this.Prefilters.Where(a => a != child), string.Empty, values);
            this.ShowLoading = true;

            // Filtering runs on a thread-pool task; ShowLoading stays true until it ends, whether
            // it succeeds or fails.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    this.ApplyPrefilters(values);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    this.HelperService.ShowMessage(tr._("ViewWindow.ApplyPrefilters.Failed {0}", ex.Message));
                }
                finally
                {
                    this.ShowLoading = false;
                }
            });
        }

        public void ApplyPrefilters(Dictionary<string, string> values)
        {
            // With null or empty values, FilteredViewActions stays null, so ViewActions falls back
            // to the view's unfiltered actions.
            this.FilteredViewActions = null;

            if (values != null && values.Any())
            {
                this.FilteredViewActions = this.Addon.ERPConnection.GetFilteredViewActions(this.m_view.Actions.ViewRef, values)?.Item1;
            }

            foreach (var prefilter in this.Prefilters)
            {
                // Each prefilter receives the filtered action with the same name, or null when
                // none matches or no filter is active.
                prefilter.ApplyFilterAction(this.FilteredViewActions?.PrefilterActions.FirstOrDefault(a => a.Name == prefilter.Name));
            }

            this.UpdateDataSource();
        }

        private PrefilterModel CreatePrefilterModel(ERPViewPrefilter p)
        {
            // Matches by name against both the view's actions and any filtered actions; either
            // argument is null when no match exists.
            return new PrefilterModel(this, p, this.View.Actions.PrefilterActions.FirstOrDefault(a => a.Name == p.Name),
                this.FilteredViewActions?.PrefilterActions.FirstOrDefault(a => a.Name == p.Name));
        }
    }
}
