/*
 * Keeps an in-memory snapshot of ERP management elements (applications, tables, views and related
 * data) fetched through the ERP connection of a ConnectionAddon, and answers lookups from that
 * snapshot or, when no current snapshot exists, straight from the connection. Refresh starts a
 * background load with a new cancellation token and an incremented counter, then waits up to five
 * seconds for it. RefreshInternal retries with backoff and publishes its result under the lock
 * only if no newer load has superseded it. The Data property exposes the snapshot only while the
 * published counter matches the latest requested one, so getters fall back to the server while a
 * load is pending. Partial refresh methods patch counters, scheduled actions and user
 * configuration in place on cached objects and raise change events, while save methods write
 * through the connection and then trigger a full refresh.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using DevExpress.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Shared between caller threads and the background load task; m_lockObj guards the snapshot,
    /// both counters, the refresh flag and the swap of the cancellation source.
    /// </summary>
    internal class MgmtCache : IDisposable
    {
        private object m_lockObj = new object();
        /// <summary>
        /// Counter of the last load whose result was published; it starts at -1 so it can never
        /// equal m_currentCounter (which becomes 1 on the first Refresh) before any load has
        /// finished, which keeps Data null until then.
        /// </summary>
        private int m_lastCounter = -1;
        private MgmtElements m_data;
        private DateTime? m_serverUpdateTimestamp;
        /// <summary>
        /// Counter of the most recently started load. Example: after two Refresh calls it is 2, and
        /// if load 2 has already published (m_lastCounter 2), a late load 1 is discarded because 1
        /// &lt; 2.
        /// </summary>
        private int m_currentCounter;
        private CancellationTokenSource m_cancelSource = new CancellationTokenSource();
        private Task m_loadingTask;
        /// <summary>
        /// Set while Refresh waits for its load; a second Refresh and all partial refresh methods
        /// return early while it is set.
        /// </summary>
        private bool m_inRefresh;

        public Dictionary<string, string> TableImportFileDict { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Addon must be assigned before Refresh, because the background load reads the connection
        /// from it; the constructor therefore blocks for up to five seconds for the first load.
        /// </summary>
        public MgmtCache(ConnectionAddon addon)
        {
            Addon = addon;
            Refresh();
        }

        /// <summary>
        /// Loops until GetMgmtElements returns data. Each exception is logged and followed by a
        /// delay that doubles per failure, 2 s, 4 s, 8 s and so on, capped at 300000 ms once
        /// doubling would pass it.
        /// </summary>
        private void RefreshInternal(int counter, CancellationToken token)
        {
            MgmtElements data = null;

            int retryMs = 2000;
            int maxRetry = 300 * 1000;

            while (data == null)
            {
                // Checked before every attempt so that a superseded or cancelled load stops
                // retrying instead of hammering the server.
                if (counter < m_lastCounter || token.IsCancellationRequested) // outdated request or cancellation was requested
                    return;
                try
                {
                    data = Addon.ERPConnection.GetMgmtElements(MgmtTypes);
                }
                catch(Exception ex)
                {
                    Logging.WriteException(ex);
                    // Retry after some time (e.g. if connection was not ready)
                    Task.Delay(retryMs, token).Wait(token);
                    retryMs = Math.Min(retryMs * 2, maxRetry);
                }
            }

            // Checked again because a newer Refresh may have started or Dispose may have cancelled
            // while the last fetch was running.
            if (counter < m_lastCounter || token.IsCancellationRequested) // outdated request or cancellation was requested
                return;

            // Data, counter and timestamp are published together under the lock so Data never
            // pairs new elements with an old counter; the timestamp is read from the connection
            // after the fetch succeeded.
            lock (m_lockObj)
            {
                m_data = data;
                m_lastCounter = counter;
                m_serverUpdateTimestamp = Addon.ERPConnection.ServerTimestamp;
            }
        }

        /// <summary>
        /// Runs at most one refresh at a time. It cancels and replaces the previous token so an
        /// older load quits at its next check, then bumps the counter and starts the load. If the
        /// load takes longer than the wait, Refresh returns anyway and Data stays null until that
        /// load publishes, so getters use the server meanwhile.
        /// </summary>
        public void Refresh()
        {
            try
            {
                lock (m_lockObj)
                {
                    if (m_inRefresh) // There is already a refresh pending
                        return;
                    
                    m_cancelSource.Cancel();
                    m_cancelSource.Dispose();
                    m_cancelSource = new CancellationTokenSource();

                    m_inRefresh = true;

                    m_currentCounter++;

                    m_loadingTask = Task.Run(() =>
                    {
                        RefreshInternal(m_currentCounter, m_cancelSource.Token);
                    });

                }

                // The wait happens outside the lock because RefreshInternal needs m_lockObj to
                // publish; waiting inside it would block the publish for the full timeout.
                m_loadingTask.Wait(5 * 1000);
            }
            finally
            {
                m_inRefresh = false;
            }
        }

        public event EventHandler<EventArgs<MgmtApplication>> AppScheduledActionsChanged;
        /// <summary>
        /// Takes the snapshot reference under the lock and calls the server outside it. It returns
        /// without a server call when no cached application has one of the ids, which includes an
        /// empty ids array. Each matching application gets only the actions whose ApplicationId
        /// equals its Id, then raises one event.
        /// </summary>
        public void RefreshScheduledActions(params int[] ids)
        {
            try
            {
                MgmtElements data = null;
                int counter = 0;
                lock (m_lockObj)
                {
                    if(m_inRefresh) // There is already a refresh pending
                        return;

                    data = m_data;
                    counter = m_currentCounter;
                }

                if(data == null || !data.Applications.Any(a => ids.Contains(a.Id)))
                    return;

                var scheduledActions = Addon.ERPConnection.GetMgmtScheduledActions(ids);
                if(scheduledActions != null)
                    foreach(var app in data.Applications.Where(a => ids.Contains(a.Id)))
                    {
                        app.ScheduledActions = scheduledActions.Where(s => s.ApplicationId == app.Id).ToArray();
                        AppScheduledActionsChanged?.Invoke(this, new EventArgs<MgmtApplication>(app));
                    }
            }
            catch(Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        public event EventHandler<EventArgs<MgmtApplication>> AppCountersChanged;
        /// <summary>
        /// Makes one server call per cached application, in order, raising AppCountersChanged after
        /// each; an exception is logged and skips all remaining applications.
        /// </summary>
        public void RefreshCounters(bool forceRefresh = false)
        {
            try
            {
                MgmtElements data = null;
                lock (m_lockObj)
                {
                    if(m_inRefresh) // There is already a refresh pending
                        return;

                    data = m_data;
                }

                if(data == null)
                    return;

                foreach(var app in data.Applications)
                    if(app != null)
                    {
                        app.Counters = Addon.ERPConnection.GetApplicationCounter(app.Id);
                        AppCountersChanged?.Invoke(this, new EventArgs<MgmtApplication>(app));
                    }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// An appId that is not in the cached applications causes no server call and no event.
        /// </summary>
        public void RefreshCounters(int appId, bool forceRefresh = false)
        {
            try
            {
                MgmtElements data = null;
                lock (m_lockObj)
                {
                    if (m_inRefresh) // There is already a refresh pending
                        return;

                    data = m_data;
                }

                if(data == null)
                    return;

                var app = data.Applications.Where(a => a.Id == appId).FirstOrDefault();
                if(app == null)
                    return;
                
                app.Counters = Addon.ERPConnection.GetApplicationCounter(appId);
                AppCountersChanged?.Invoke(this, new EventArgs<MgmtApplication>(app));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        public event EventHandler RootUserConfigurationChanged;
        public event EventHandler<EventArgs<MgmtApplication>> AppUserConfigurationChanged;
        public event EventHandler<EventArgs<MgmtView>> ViewUserConfigurationChanged;
        /// <summary>
        /// Root replaces only the root user configuration, and only when RootProps is cached; a
        /// null server answer sets it to null. Applications copies the configuration onto cached
        /// applications and ignores any the cache lacks. Views takes view ids but fetches by the
        /// view's group id, matching how GetView is keyed.
        /// </summary>
        public void RefreshUserConfiguration(UserConfigurationType type, params int[] ids)
        {
            try
            {
                MgmtElements data = null;
                lock(m_lockObj)
                {
                    if(m_inRefresh) // There is already a refresh pending
                        return;

                    data = m_data;
                }

                if(data == null)
                    return;

                if(type == UserConfigurationType.Root && data.RootProps != null)
                {
                    data.RootProps.UserConfiguration = Addon.ERPConnection.GetMgmtRootProperties()?.UserConfiguration;
                    RootUserConfigurationChanged?.Invoke(this, EventArgs.Empty);
                }
                else if(type == UserConfigurationType.Applications)
                {
                    var apps = Addon.ERPConnection.GetMgmtApplications(ids);
                    if(apps != null)
                        foreach(var app in apps)
                        {
                            var cachedApp = data.Applications.FirstOrDefault(a => a.Id == app.Id);
                            if(cachedApp != null)
                            {
                                cachedApp.UserConfiguration = app.UserConfiguration;
                                AppUserConfigurationChanged?.Invoke(this, new EventArgs<MgmtApplication>(cachedApp));
                            }
                        }
                }
                else if(type == UserConfigurationType.Views)
                    foreach(var id in ids)
                    {
                        var view = data.Views.FirstOrDefault(a => a.Id == id);
                        if(view != null)
                        {
                            view.UserConfiguration = Addon.ERPConnection.GetView(view.Group.Id)?.UserConfiguration;
                            ViewUserConfigurationChanged?.Invoke(this, new EventArgs<MgmtView>(view));
                        }
                    }
            } catch(Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Returns null unless the latest requested load has published. Example: Refresh raises
        /// m_currentCounter to 3 while m_lastCounter is still 2, so Data is null until load 3 sets
        /// m_lastCounter to 3.
        /// </summary>
        private MgmtElements Data
        {
            get
            {
                lock (m_lockObj)
                    return m_currentCounter == m_lastCounter ? m_data : null;
            }
        }

        /// <summary>
        /// Read without the lock; it changes together with the snapshot when a load publishes.
        /// </summary>
        public DateTime? ServerUpdateTimestamp { get => m_serverUpdateTimestamp; }

        /// <summary>
        /// The load always requests these three element types; the other collections used by the
        /// getters may therefore be null in the snapshot, in which case those getters use the
        /// server.
        /// </summary>
        private MgmtElementTypes MgmtTypes => MgmtElementTypes.Applications | MgmtElementTypes.Tables | MgmtElementTypes.Views; // This setting could be changed in Future
        public virtual List<int> VirtList { get; set; }
        /// <summary>
        /// Has no storage of its own and returns whatever VirtList returns, including any override.
        /// </summary>
        public List<int> SecondList => VirtList;

        public Dictionary<String, String> ServerConfiguration => Addon.ERPConnection.ServerConfiguration;

        public MelnoTec.DMS.ClientPlugin.Base.MelveVoConnection DMSConnection => Addon.Connection;
        
        public ConnectionAddon Addon { get; private set; }

        /// <summary>
        /// Every getter below follows one pattern: when Data and the needed collection are
        /// non-null, it filters the cached collection with a lazy LINQ query evaluated on
        /// enumeration; otherwise it asks the connection.
        /// </summary>
        internal IEnumerable<MgmtInterface> GetApplicationInterfaces(int id)
        {
            if(Data?.Interfaces != null)
                return Data.Interfaces.Where(a => a.ApplicationId == id);
            return Addon.ERPConnection.GetApplicationInterfaces(id);
        }

        public IEnumerable<MgmtTable> GetApplicationTables(int id)
        {
            if(Data?.Tables != null)
                return Data.Tables.Where(a => a.ApplicationId == id);
            return Addon.ERPConnection.GetApplicationTables(id);
        }

        public MgmtViewGroup GetMgmtViewGroup(string name)
        {
            if (Data?.ViewGroups != null)
                return Data.ViewGroups.FirstOrDefault(a => a.Name == name);
            // The fallback loads every view group and filters by name locally.
            return Addon.ERPConnection.GetMgmtViewGroups().FirstOrDefault(a => a.Name == name);
        }

        /// <summary>
        /// In the cached branch an empty ids array yields an empty array, because Contains never
        /// matches.
        /// </summary>
        public MgmtViewGroup[] GetMgmtViewGroups(params int[] ids)
        {
            if (Data?.ViewGroups != null)
                return Data.ViewGroups.Where(a => ids.Contains(a.Id)).ToArray();
            return Addon.ERPConnection.GetMgmtViewGroups(ids);
        }

        public IEnumerable<MgmtViewGroup> GetMgmtViewGroupsByParent(int id)
        {
            // Children are matched by their Parent id, so passing a root view group id returns its
            // direct children only.
            if(Data?.ViewGroups != null)
                return Data.ViewGroups.Where(a => a.Parent == id);
            return Addon.ERPConnection.GetMgmtViewGroupsByParent(id);
        }

        public IEnumerable<MgmtDialog> GetDialogs(params int[] ids)
        {
            if(Data?.Dialogs != null)
                return Data.Dialogs.Where(a => ids.Contains(a.Id));
            return Addon.ERPConnection.GetDialogs(ids);
        }

        public IEnumerable<MgmtDialog> GetApplicationDialogs(int id)
        {
            if(Data?.Dialogs != null)
                return Data.Dialogs.Where(a => a.ApplicationId == id);
            return Addon.ERPConnection.GetApplicationDialogs(id);
        }

        public IEnumerable<MgmtDialog> GetTableDialogs(int id)
        {
            if(Data?.Dialogs != null)
                return Data.Dialogs.Where(a => a.TableId == id);
            return Addon.ERPConnection.GetTableDialogs(id);
        }

        public IEnumerable<MgmtDialog> GetInterfaceDialogs(int id)
        {
            if(Data?.Dialogs != null)
                return Data.Dialogs.Where(a => a.InterfaceId == id);
            // The fallback resolves the interface's application and filters its dialogs by interface id.
            var iface = Addon.ERPConnection.GetInterfaces(new[] { id })?.FirstOrDefault(a => a.Id == id);
            if(iface == null)
                return Enumerable.Empty<MgmtDialog>();
            return Addon.ERPConnection.GetApplicationDialogs(iface.ApplicationId)?.Where(a => a.InterfaceId == id);
        }

        /// <summary>
        /// Null or empty ids return all cached applications rather than none.
        /// </summary>
        public IEnumerable<MgmtApplication> GetMgmtApplications(params int[] ids)
        {
            if(Data?.Applications != null)
            {
                if(ids == null || ids.Length == 0)
                    return Data.Applications;
                else
                    return Data.Applications.Where(a => ids.Contains(a.Id));
            }
            return Addon.ERPConnection.GetMgmtApplications(ids);
        }

        /// <summary>
        /// Matches on the string ApplicationId, not the numeric Id; null or empty input returns
        /// null without any lookup.
        /// </summary>
        public MgmtApplication GetMgmtApplication(string applicationId)
        {
            if (string.IsNullOrEmpty(applicationId))
                return null;
            if (Data?.Applications != null)
                return Data.Applications.Where(a => a.ApplicationId == applicationId).FirstOrDefault();
            return Addon.ERPConnection.GetMgmtApplications().Where(a => a.ApplicationId == applicationId).FirstOrDefault();
        }

        public IEnumerable<MgmtTable> GetTables(params int[] ids)
        {
            if(Data?.Tables != null)
            {
                if(ids == null || ids.Length == 0)
                    return Data.Tables;
                else
                    return Data.Tables.Where(a => ids.Contains(a.Id));
            }
            return Addon.ERPConnection.GetTables(ids);
        }

        internal IEnumerable<MgmtInterface> GetInterfaces(params int[] ids)
        {
            if(Data?.Interfaces != null)
            {
                if(ids == null || ids.Length == 0)
                    return Data.Interfaces;
                else
                    return Data.Interfaces.Where(a => ids.Contains(a.Id));
            }
            return Addon.ERPConnection.GetInterfaces(ids);
        }

        /// <summary>
        /// Scans every column of every cached table for Reference-type columns that point to table
        /// id, and pairs each hit with the owning table's display name and id.
        /// </summary>
        public IEnumerable<MgmtTableColumnWithTable> GetReferenceColumns(int id)
        {
            if(Data?.Tables != null)
                return Data.Tables
                    .SelectMany(a => a.TableColumns.Where(c => c.Type == ERPDataType.Reference && c.ReferencedTableId == id)
                        .Select(d => new MgmtTableColumnWithTable { Column = d, TableName = a.DisplayName, TableId = a.Id }));
            
            return Addon.ERPConnection.GetReferenceColumns(id);
        }

        /// <summary>
        /// Resolves the mapping's string application id to an application, then picks that
        /// application's interface by name; a null mapping or an unknown application yields null.
        /// </summary>
        public MgmtInterface GetInterface(MgmtInterfaceMapping mapping)
        {
            if(mapping != null)
            {
                var app = GetMgmtApplication(mapping.ApplicationId);
                if(app != null)
                    return GetApplicationInterfaces(app.Id)
                        .FirstOrDefault(a => a.Name == mapping.InterfaceName);
            }
            return null;
        }

        /// <summary>
        /// Has no server fallback: it returns null when no current snapshot exists or the id is
        /// unknown, and the cached counters are only as fresh as the last RefreshCounters call.
        /// </summary>
        public MgmtCounter[] GetApplicationCounter(int id)
        {
            return Data?.Applications?.Where(a => a.Id == id).FirstOrDefault()?.Counters;
        }

        /// <summary>
        /// The id here is a view group id, compared with Group.Id, not the view's own Id.
        /// </summary>
        public MgmtView GetView(int id)
        {
            if (Data?.Views != null)
                return Data.Views.Where(a => a.Group.Id == id).FirstOrDefault();
            return Addon.ERPConnection.GetView(id);
        }

        /// <summary>
        /// A null applicationId returns every view.
        /// </summary>
        public IEnumerable<MgmtView> GetViews(int? applicationId = null)
        {
            if (Data?.Views != null)
            {
                if (applicationId != null)
                    return Data.Views.Where(a => a.ApplicationId == applicationId);
                else 
                    return Data.Views;
            }
            else
                return GetViewsFallback(applicationId);
        }

        /// <summary>
        /// Walks the view group tree breadth-first from each application's root view group: groups
        /// that have a view yield GetView(group id), the rest are queued so their children are
        /// visited. It is a lazy iterator, so each step may call the server when it runs.
        /// </summary>
        private IEnumerable<MgmtView> GetViewsFallback(int? applicationId = null)
        {
            var queue = new Queue<int>();

            // Passing null ids when no application is given makes GetMgmtApplications return all
            // applications.
            foreach (var app in GetMgmtApplications(applicationId != null ? new[] { (int)applicationId } : null))
                queue.Enqueue(app.RootViewGroupId);
            
            while (queue.Count > 0)
            {
                var group = queue.Dequeue();
                foreach (var g in GetMgmtViewGroupsByParent(group))
                {
                    if(g.HasView)
                        yield return GetView(g.Id);
                    else
                        queue.Enqueue(g.Id);
                }
            }
        }

        public MgmtRootProperties GetMgmtRootProperties()
        {
            if (Data?.RootProps != null)
                return Data.RootProps;
            return Addon.ERPConnection.GetMgmtRootProperties();
        }

        /// <summary>
        /// Writes through to the server and, when a current snapshot exists, stores the object the
        /// server returned instead of the one passed in.
        /// </summary>
        public MgmtRootProperties SaveMgmtRootProperties(MgmtRootProperties props)
        {
            var propsChange = Addon.ERPConnection.SaveMgmtRootProperties(props);
            if (Data != null)
                Data.RootProps = propsChange;
            return propsChange;
        }

        /// <summary>
        /// Saves the given application
        /// </summary>
        /// <param name="application">The application</param>
        /// <param name="progState"></param>
        /// <returns>The updated application</returns>
        public async Task<MgmtApplication> SaveApplication(MgmtApplication application, IProgressStatus progState = null)
        {
            // New applications are saved without a named lock; others hold a lock on their
            // ConfigurationId for the whole save, released in the finally block even when the save
            // fails.
            EntryLock appLock = null;
            try
            {
                // No lock, if the application is new.
                if (application.State != MgmtChangeState.New)
                    appLock = Addon.ERPConnection.AcquireNamedLock(application.ConfigurationId, true);
                // Refresh runs only when a current snapshot exists, since while Data is null the
                // getters already read from the server; it can block this continuation for up to
                // five seconds.
                var updatedApplication = await Addon.ERPConnection.SaveApplication(application, progState);

                // Refresh the cache (if it is set)
                if (Data != null)
                    Refresh();

                return updatedApplication;
            }
            catch(ERPException erpEx) when(erpEx.Type == RequestResultType.ValidationError)
            {
                // Only validation errors are rewrapped, with the server's SubMessage appended and
                // the original kept as inner exception; other exceptions propagate unchanged.
                throw new Exception("Die Anwendung konnte nicht gespeichert werden! " + erpEx.SubMessage + " || Details: ", erpEx);
            }
            finally
            {
                appLock?.Release();
            }
        }

        /// <summary>
        /// Saves the given interfaces
        /// </summary>
        /// <param name="ifaces">The interfaces</param>
        /// <param name="progState"></param>
        /// <returns>The updated interfaces</returns>
        internal async Task<MgmtInterface[]> SaveInterfaces(MgmtInterface[] ifaces, IProgressStatus progState = null)
        {
            // All interfaces go to the server in one call and are followed by a single refresh.
            var updatedInterface = await Addon.ERPConnection.SaveInterfaces(ifaces, progState);

            // Refresh the cache (if it is set)
            if(Data != null)
                Refresh();

            return updatedInterface;
        }

        /// <summary>
        /// Saves the given interface
        /// </summary>
        /// <param name="iface">The interface</param>
        /// <param name="progState"></param>
        /// <returns>The updated interface</returns>
        internal async Task<MgmtInterface> SaveInterface(MgmtInterface iface, IProgressStatus progState = null)
        {
            // Wraps the interface in a one-element array and returns the first result, or null
            // when the server returned none.
            return (await SaveInterfaces(new MgmtInterface[]{iface}, progState)).FirstOrDefault();
        }

        /// <summary>
        /// Saves the given table
        /// </summary>
        /// <param name="table">The table</param>
        /// <param name="progState"></param>
        /// <returns>The updated table</returns>
        public async Task<MgmtTable> SaveTable(MgmtTable table, IProgressStatus progState = null)
        {
            // Same write-then-refresh pattern as SaveInterfaces.
            var bdTable = await Addon.ERPConnection.SaveTable(table, progState);

            // Refresh the cache (if it is set)
            if(Data != null)
                Refresh();

            return bdTable;
        }

        /// <summary>
        /// Saves the given group
        /// </summary>
        /// <param name="group">The group</param>
        /// <param name="progState"></param>
        /// <returns>The updated group</returns>
        public async Task<MgmtViewGroup> SaveMgmtViewGroup(MgmtViewGroup group, IProgressStatus progState = null)
        {
            var updatedGroup = await Addon.ERPConnection.SaveMgmtViewGroup(group, progState);

            // Refresh the cache (if it is set)
            if(Data != null)
                Refresh();

            return updatedGroup;
        }

        /// <summary>
        /// Saves the given view
        /// </summary>
        /// <param name="view">The view</param>
        /// <param name="progState"></param>
        /// <returns>The updated view</returns>
        public async Task<MgmtView> SaveView(MgmtView view, IProgressStatus progState = null)
        {
            var updatedView = await Addon.ERPConnection.SaveView(view, progState);

            // Refresh the cache (if it is set)
            if(Data != null)
                Refresh();

            return updatedView;
        }

        /// <summary>
        /// Saves the given dialog
        /// </summary>
        /// <param name="dlg">The dialog</param>
        /// <param name="progState"></param>
        /// <returns>The updated dialog</returns>
        public async Task<MgmtDialog> SaveDialog(MgmtDialog dlg, IProgressStatus progState = null)
        {
            // Dialogs saved with any state other than Modified trigger a full refresh; Modified
            // dialogs are patched in the cached list instead, avoiding a full reload.
            var updatedDialog = await Addon.ERPConnection.SaveDialog(dlg, progState);

            // Refresh the cache (if it is set)
            if(Data != null)
                if(dlg.State != MgmtChangeState.Modified)
                    Refresh();
                else
                {
                    // Update the dialog locally
                    try
                    {
                        // FindIndex comes from the DevExpress extensions; an id not found in the
                        // cache falls back to a full refresh.
                        var index = Data.Dialogs.FindIndex(a => a.Id == updatedDialog.Id);
                        if(index < 0) // If dialog is new
                            Refresh();
                        else // Update the dialog
                            Data.Dialogs[index] = updatedDialog.Clone(Addon.ERPConnection);
                    }
                    catch(Exception ex)
                    {
                        // Only the dialog collection is dropped, so the other collections are
                        // still served from the snapshot while dialog getters use the server.
                        Logging.WriteException(ex);

                        // Pretend the cache is uninitialized -> will be refreshed by the next request
                        Data.Dialogs = null;
                    }
                }

            return updatedDialog;
        }

        /// <summary>
        /// Unlike the save methods, this and the two protection methods refresh whether or not a
        /// snapshot is current.
        /// </summary>
        public MgmtApplication ResetImportInformation(int id)
        {
            var ret = Addon.ERPConnection.ResetImportInformation(id);
            Refresh();
            return ret;
        }

        public MgmtApplication ProtectApplication(int id, ref string protectInfo)
        {
            // protectInfo is passed by reference to the connection, so the caller sees whatever
            // value the connection leaves in it.
            var ret = Addon.ERPConnection.ProtectApplication(id, ref protectInfo);
            Refresh();
            return ret;
        }

        public MgmtApplication UnprotectApplication(int id)
        {
            var ret = Addon.ERPConnection.UnprotectApplication(id);
            Refresh();
            return ret;
        }

        #region IDisposable Support
        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        /// <summary>
        /// Cancelling stops a running load at its next check or during a retry delay; the cached
        /// snapshot itself is left in place. disposedValue makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!disposedValue)
            {
                if(disposing)
                {
                    m_cancelSource.Cancel();
                    m_cancelSource.Dispose();
                }

                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
