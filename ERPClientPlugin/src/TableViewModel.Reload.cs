/*
 * Turns an ERP view from the server and an optional locally saved form layout into the column list
 * of a grid. The layout covers columns, grouping, summaries and filter. Reload picks the view,
 * looks up its display name and application icon, and then runs ReloadInternal on the dispatcher
 * thread. InitView merges the saved layout into the view and sets m_viewTimestamp. HasViewChanged
 * compares a saved layout against the view and against that timestamp to decide whether the grid
 * must be rebuilt. Changing FilterCriteria raises ReloadScheduler, and OnLeaving exports the
 * current view.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal partial class TableViewModel : ERPGridModelBase, IToolbarActionContainer, IExportModel, IPrefilterModelParent
    {

        /// <summary>
        /// Wenn neuer ConfigWerte haben soll das Grid neugeladen werden 
        /// </summary>
        private bool HasViewChanged(FormsViewConfiguration fvc, MelnoTec.ERP.Connection.ERPView view, bool resultIfNewer)
        {
            // Any exception is logged and the method answers false, so a failing comparison never
            // forces a reload.
            try
            {
                if (view == null)
                    return false;

                // A server view stamped later than the last applied layout short-circuits all
                // further checks, and the caller decides through resultIfNewer whether that counts
                // as a change.
                if (view.Timestamp > m_viewTimestamp)
                    return resultIfNewer;

                // Only visible server columns are compared, position by position with the form
                // columns. A count mismatch alone already counts as a change.
                var columns = view.Info.ViewColumns.Where(a => a.State == ColumnState.Visible).ToArray();
                if (columns.Length != fvc.Columns.Count)
                    return true;

                for (int i = 0; i < columns.Length; i++)
                {
                    var colum = columns[i];
                    var formColum = fvc.Columns[i];

                    // Because every compared server column is visible, the Hidden test is true
                    // exactly when the form column is marked hidden. So any hidden form column
                    // reports a change.
                    if (formColum.Width != colum.Width ||
                        formColum.ShowMemo != colum.ShowMemo ||
                        formColum.ColumnName != colum.FieldName ||
                        formColum.DisplayName != colum.DisplayName ||
                        formColum.Hidden == (colum.State == ColumnState.Visible) ||
                        formColum.SortOrder != colum.SortOrder)
                    {
                        return true;
                    }

                }

                // Any non-empty saved filter counts as a change, whatever the server holds.
                if (!string.IsNullOrEmpty(fvc.Configuration.Filter))
                    return true;

                if (fvc.Configuration.GroupCount != view.Info.Configuration.GroupCount)
                    return true;

                if (fvc.Configuration.FormatConditions != view.Info.Configuration.FormatConditions)
                    return true;

                // A null group array is treated like an empty one, so null on one side and zero
                // groups on the other compare equal.
                if ((fvc.Configuration.Groups?.Length ?? 0) != (view.Info.Configuration.Groups?.Length ?? 0))
                    return true;

                if (fvc.Configuration.Groups != null && view.Info.Configuration.Groups != null)
                {
                    for (int i = 0; i < fvc.Configuration.Groups.Length; i++)
                    {
                        if (fvc.Configuration.Groups[i] != view.Info.Configuration.Groups[i])
                            return true;
                    }
                }

                if (fvc.Configuration.SummaryConfiguration != null || view.Info.Configuration.SummaryConfiguration != null)
                {
                    if ((fvc.Configuration.SummaryConfiguration == null) != (view.Info.Configuration.SummaryConfiguration == null))
                        return true;
                    if (fvc.Configuration.SummaryConfiguration.Length != view.Info.Configuration.SummaryConfiguration?.Length)
                        return true;
                    for (int i = 0; i < fvc.Configuration.SummaryConfiguration.Length; i++)
                    {
                        if (!fvc.Configuration.SummaryConfiguration[i].Equals(view.Info.Configuration.SummaryConfiguration[i]))
                            return true;
                    }
                }


            }
            catch (Exception e) { Logging.WriteException(e); }
            // Reached only when every column, grouping, format and summary check matched.
            return false;
        }

        #region IExportModel

        public void OnLeaving()
        {
            try
            {
                // Invoke blocks until the export of m_view has run on the dispatcher thread.
                // Errors from it are caught and logged below.
                Dispatcher.Invoke(() =>
                {
                    ExportView(m_view);
                });
            }
            catch (Exception e) { Logging.WriteException(e); }
        }

        #endregion

        private void MelveVo_ResetConfig(object sender, EventArgs e)
        {
            View = null; // Pointer auf die View löschen, beim Neuladen kann eine Andere verwendet werden
            // Reload without arguments takes its last branch, which fetches the current view id
            // again from the connection.
            Reload();
        }

        public event EventHandler DataSourceUpdated;
        public event EventHandler ViewReloaded;


        /// <summary>
        /// Raised by the FilterCriteria setter each time SetValue reports a change.
        /// </summary>
        public event EventHandler ReloadScheduler;
        public event EventHandler SchedulerNavigateForeward;
        public event EventHandler SchedulerNaviageBackward;
        public event EventHandler SchedulerGoToToday;
        public event EventHandler SchedulerGoToDate;

        #region DataLoad

        /// <summary>
        /// Builds the ordered column wrappers for the grid and writes the saved filter, groups and
        /// summaries into view.Info.Configuration. A saved layout that cannot be used is deleted,
        /// and the server's column set is used instead.
        /// </summary>
        private IEnumerable<ColumnInfoServerWrapper> InitView(MelnoTec.ERP.Connection.ERPView view, ViewWrapper vw)
        {
            var result = new List<ColumnInfoServerWrapper>();
            // The existing client filter survives only when UseInitialClientFilter is set;
            // otherwise it is cleared.
            FilterCriteria = UseInitialClientFilter ? FilterCriteria : null;

            var viewConfigApplied = false;
            // The server filter is dropped first, so the only filter applied is the one taken from
            // a saved layout.
            view.Info.Configuration.Filter = null;
            //Es liefen Probleme mit diviziert den Filterconfiguratio
            if (vw?.ViewConfig != null)
            {
                bool delete = false;
                try
                {
                    // Form Layout überschreibt die Layoutparameter von der view
                    if (vw.Timestamp < view.Timestamp || DoNotSaveViewChanges)
                    {
                        // Wen der Client nicht im stande ist, die Spalten zu laden, dann löscht er die viewConfig
                        var cachedColumns = view.Info.ViewColumns.Select(a => a.FieldName).ToArray() ?? Array.Empty<string>();

                        var formColumns = vw.ViewConfig.Columns;
                        // At least one saved column must still exist on the server, otherwise the
                        // whole saved layout is discarded.
                        if (formColumns == null || !formColumns.Any(a => cachedColumns.Contains(a.ColumnName)))
                        {
                            delete = true;
                        }
                        else
                        {
                            view.Info.Configuration.Filter = vw.ViewConfig.Configuration.Filter;

                            // Gruppierung vervollständigen
                            var serverGruppierung = vw.ViewConfig.Configuration?.Groups?.Where(a => cachedColumns.Contains(a))?.ToArray() ?? Array.Empty<string>();
                            // Saved groups on columns that no longer exist are dropped, and
                            // GroupCount follows the filtered array. For example, saved groups [A,
                            // X] with X gone become [A] and a count of 1.
                            view.Info.Configuration.GroupCount = serverGruppierung.Count();
                            view.Info.Configuration.Groups = serverGruppierung;

                            // Überlagerungen vervollständigen
                            var serverUberlagerungen = new List<ERPViewSummaryConfiguration>(vw.ViewConfig.Configuration?.SummaryConfiguration?.Where(a => cachedColumns.Contains(a.Column))?.ToArray() ?? Array.Empty<ERPViewSummaryConfiguration>());

                            // Server summaries that no saved summary matches with == are appended,
                            // so summaries from both sides are kept.
                            foreach (var u in view.Info.Configuration.SummaryConfiguration ?? Array.Empty<ERPViewSummaryConfiguration>())
                            {
                                if (!serverUberlagerungen.Any(a => a == u))
                                    serverUberlagerungen.Add(u);
                            }
                            view.Info.Configuration.SummaryConfiguration = serverUberlagerungen.ToArray();
                            #region Spaltenanzeige anpassen
                            //Erster Schritt: alle Spalten von der Datenbank holen.
                            var listAllColumns = view.Info.ViewColumns
                                                            .Where(a => (a.State & ColumnState.Embedded) == ColumnState.Visible)
                                                            .Select((a, i) => new ColumnInfoServerWrapper(Addon, view.Info.Configuration, a, i)).ToList();



                            // Saved columns come first, in saved order, with their width, sort
                            // order and visibility. AddColumn gets index -1 here, so each one is
                            // appended.
                            foreach (var c in vw.ViewConfig.Columns)
                            {
                                var column = listAllColumns.FirstOrDefault(a => string.Equals(a.FieldName, c.ColumnName));
                                if (column != null)
                                {
                                    AddColumn(result, column, -1, c);
                                }
                            }

                            //Default Anzeige der Spalten
                            for (int i = 0; i < listAllColumns.Count; i++)
                            {
                                // Remaining server columns are inserted at their server position
                                // where that fits. Example: server A,B,C,D and saved C,A give
                                // [C,A]. Then B is inserted at 1, giving [C,B,A], and D (index 3,
                                // not below 3) is appended, giving [C,B,A,D].
                                var col = listAllColumns[i];
                                if (!result.Contains(col))
                                    AddColumn(result, col, i, null);
                            }

                            // Renumbers VisibleIndex 0..n-1 in list order, replacing the -1 that
                            // AddColumn set.
                            int vi = 0;
                            foreach (var r in result)
                            {
                                r.ColumnState.VisibleIndex = vi++;
                            }
                            #endregion
                            // The merge result is stamped with the current time; HasViewChanged
                            // compares server view timestamps against this value.
                            m_viewTimestamp = DateTime.Now;
                            viewConfigApplied = true;
                        }
                    }
                    //Use local viewConfig
                    else
                    {
                        // In this branch the saved layout is newer and may be kept, so its filter,
                        // format conditions, groups and summaries replace the server's wholesale.
                        view.Info.Configuration.Filter = vw.ViewConfig.Configuration.Filter;

                        view.Info.Configuration.FormatConditions = vw.ViewConfig.Configuration.FormatConditions;
                        view.Info.Configuration.GroupCount = vw.ViewConfig.Configuration.GroupCount;
                        view.Info.Configuration.Groups = vw.ViewConfig.Configuration.Groups;
                        view.Info.Configuration.SummaryConfiguration = vw.ViewConfig.Configuration.SummaryConfiguration;

                        result.AddRange(view.Info.ViewColumns.Where(a => a.State == ColumnState.Visible).Select(a => new ColumnInfoServerWrapper(Addon, view.Info.Configuration, a, -1)));
                        int visibleIndex = 0;
                        foreach (var c in vw.ViewConfig.Columns)
                        {
                            // Only wrappers whose VisibleIndex is still negative take the saved
                            // settings. A repeated saved column name therefore does not move a
                            // column twice.
                            var column = result.FirstOrDefault(a => a.FieldName == c.ColumnName);
                            if (column != null)
                            {
                                if (column.ColumnState.VisibleIndex < 0)
                                {
                                    column.ColumnState.Width = new GridColumnWidth(c.Width);
                                    column.ColumnState.SortOrder = TypeMapping.MapTo<MelnoTec.ERP.Connection.SortOrder, DevExpress.Data.ColumnSortOrder>(c.SortOrder);
                                    column.ColumnState.VisibleIndex = visibleIndex++;
                                    column.VisibleColumn = !c.Hidden;
                                }
                            }
                        }

                        foreach (var column in result.Where(a => a.ColumnState.VisibleIndex >= 0))
                        {
                            column.ColumnState.VisibleIndex = visibleIndex++;
                        }
                        // The saved layout's own timestamp becomes the reference, rather than the
                        // current time used in the merge branch.
                        m_viewTimestamp = vw.Timestamp;
                        viewConfigApplied = true;
                    }
                }
                catch (Exception _e)
                {
                    Logging.WriteException(_e);
                    delete = true;
                }
                if (delete)
                    ConfigHelper.DeleteView(vw.ServerURI, vw.ViewID);
            }

            // Fallback when there is no saved layout or it was rejected. Wrappers already placed
            // keep their relative order and are numbered first, and unplaced ones (-1) follow.
            if (!viewConfigApplied)
            {
                int visibleIndex = 0;
                if (result.Count > 0)
                {
                    foreach (var item in result.Where(a => a.ColumnState.VisibleIndex >= 0).OrderBy(a => a.ColumnState.VisibleIndex))
                    {
                        item.ColumnState.VisibleIndex = visibleIndex++;
                    }

                    foreach (var item in result.Where(a => a.ColumnState.VisibleIndex == -1))
                    {
                        item.ColumnState.VisibleIndex = visibleIndex++;
                    }
                }


                // Only columns without the Embedded bit are added, as for a saved layout above;
                // columns already in result are skipped, so a field name appears only once.
                foreach (var c in view.Info.ViewColumns.Where(a => (a.State & ColumnState.Embedded) == ColumnState.Visible))
                {
                    if (!result.Any(a => a.FieldName == c.FieldName))
                    {
                        // Each added server column gets the next free index after the columns
                        // already in result.
                        result.Add(new ColumnInfoServerWrapper(Addon, view.Info.Configuration, c, visibleIndex++));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resets VisibleIndex to -1 so the caller can number the columns afterwards. When a saved
        /// column configuration is given, its width, mapped sort order and hidden flag are applied.
        /// </summary>
        private void AddColumn(IList<ColumnInfoServerWrapper> result, ColumnInfoServerWrapper column, int index, FormsColumnConfiguration fcc)
        {
            column.ColumnState.VisibleIndex = -1;
            if (fcc != null)
            {
                column.ColumnState.Width = new GridColumnWidth(fcc.Width);
                column.ColumnState.SortOrder = TypeMapping.MapTo<MelnoTec.ERP.Connection.SortOrder, DevExpress.Data.ColumnSortOrder>(fcc.SortOrder);
                column.VisibleColumn = !fcc.Hidden;
            }
            // An index of -1 or one at or beyond the list end appends the column; only an index
            // inside the list inserts it.
            if (index >= 0 && index < result.Count)
            {
                result.Insert(index, column);
            }
            else
            {
                result.Add(column);
            }
        }
        #endregion
        #region PrefilterModelParent
        public string ServerFilter { get => GetValue<string>(); set => SetValue(value); }
        #endregion

        public override DevExpress.Data.Filtering.CriteriaOperator FilterCriteria
        {
            get => GetValue<DevExpress.Data.Filtering.CriteriaOperator>();
            set
            {
                // ReloadScheduler is raised only when SetValue returns true. Assigning the same
                // criteria again does not reload the scheduler.
                if (SetValue(value))
                {
                    ReloadScheduler?.Invoke(this, EventArgs.Empty);

                }
            }
        }

        /// <summary>
        /// Three cases. A different viewId loads that view and makes it m_view. The initial flag
        /// uses the cached view and resolves names from the local view structure. Otherwise the
        /// current view id is fetched again without replacing m_view.
        /// </summary>
        public void Reload(int? viewId = null, bool initial = false)
        {
            try
            {
                MelnoTec.ERP.Connection.ERPView view;
                if (viewId != null && viewId.Value != m_view.Id)
                {
                    ERPApplication app = null;
                    // First() throws when the connection returns no view for the id. The catch
                    // block below turns that into a logged error and a user message.
                    view = m_view = Addon.ERPConnection.GetViews(new[] { (int)viewId }).First();

                    m_displayName = Addon.ERPConnection.GetViewGroupPath((int)viewId, out app).FirstOrDefault()?.DisplayName;
                    m_appIcon = app?.RootViewGroup?.IconName;
                }
                else if (initial)
                {
                    ERPViewGroup path = Addon.RootItem.ViewStructure.ViewGroups.FirstOrDefault(vg => vg.ViewId == m_view.Id);
                    ERPApplication app = null;
                    view = m_view;
                    if (path != null)
                    {
                        // The application is the one whose root view group is the parent of the
                        // found view group.
                        app = Addon.RootItem.ViewStructure.Applications.FirstOrDefault(a => a.RootViewGroup.Id == path.ParentId);
                    }

                    // The server lookup is used when either the view group or its application is
                    // missing locally.
                    if (path == null || app == null)
                    {
                        // Fallback
                        path = Addon.ERPConnection.GetViewGroupPath(m_view.Id, out app).FirstOrDefault();
                    }

                    m_displayName = path?.DisplayName;
                    m_appIcon = app?.RootViewGroup?.IconName;
                }
                else
                {
                    view = Addon.ERPConnection.GetViews(new[] { m_view.Id }).First();
                    ERPApplication app = null;
                    Addon.ERPConnection.GetViewGroupPath(m_view.Id, out app).FirstOrDefault();
                    Addon.RootItem.ViewStructure.ViewGroups.FirstOrDefault(vg => vg.ViewId == m_view.Id);
                    ERPViewGroup path = Addon.ERPConnection.GetViewGroupPath(m_view.Id, out app).FirstOrDefault();
                    m_displayName = path?.DisplayName;
                    m_appIcon = app?.RootViewGroup?.IconName;
                }

                // When Dispatcher is null the comparison yields false, and ReloadInternal runs
                // directly on the calling thread.
                if (Dispatcher?.CheckAccess() == false)
                {
                    Dispatcher.Invoke(() => ReloadInternal(view));
                }
                else
                {
                    ReloadInternal(view);
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                // The unwrapped exception message is placed into the translated error text shown
                // to the user.
                PrintError(tr._(@"Es konnten keine Daten von Server geladen werden.<br/>Grund: {0}", e.Unwrap().Message));
            }
            finally
            {
                // Runs on success and on failure alike, so the loading indicator is always
                // cleared.
                ShowLoading = false;
            }
        }

        public SchedulerInformation SchedulerInformation { get => GetValue<SchedulerInformation>(); set => SetValue(value); }
    }
}
