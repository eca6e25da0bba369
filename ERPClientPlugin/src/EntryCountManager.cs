/*
 * Keeps live counts of the entries in ERP views, each count optionally narrowed by a filter
 * string, and hands them to callers as EntryCount handles that raise property-change events.
 * RequestEntryCount groups requests by view id, starts one task per view that loads the view and
 * subscribes to its server notifications, and shares one CountRequest among all callers whose
 * parsed filters compare equal. Counting runs off the caller's thread through a single work queue
 * keyed by view id or by CountRequest, where queueing a key drops any work still pending for it.
 * Server notifications invalidate counts or queue fresh ones, while releasing handles or disposing
 * removes entries and disposes the notification subscriptions. The requests map and the queue are
 * guarded by lock(this).
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Connection.ServerREST;
using MelnoTec.ERP.Util;
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class EntryCountManager : IDisposable
    {
        /// <summary>
        /// The handle given to callers; its release action goes to the EntryLock base, and a set of
        /// Value raises PropertyChanged only when the number actually differs.
        /// </summary>
        public class EntryCount : EntryLock, INotifyPropertyChanged
        {
            public EntryCount(Action releaseFunc) : base(releaseFunc) { }

            public event PropertyChangedEventHandler PropertyChanged;

            int value;
            public int Value { get => value; set { if (value != this.value) { this.value = value; FirePropertyChanged(); } } }

            void FirePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Per-view state: View is null until LockTask has loaded it or after a notification
        /// invalidates it, LockTask yields the notification subscription that CleanupRequests and
        /// Dispose dispose, and Requests holds one entry per distinct filter.
        /// </summary>
        private class CountRequests
        {
            ERPView view;
            public ERPView View { get => view; set => view = value; }

            Task<EntryLock> lockTask;
            public Task<EntryLock> LockTask { get => lockTask; set => lockTask = value; }

            List<CountRequest> requests = new List<CountRequest>();
            public List<CountRequest> Requests => requests;
        }

        /// <summary>
        /// One count for one view and one filter; setting Value copies the number into every
        /// dependant handle, so all callers sharing the filter see the same count.
        /// </summary>
        private class CountRequest
        {
            CountRequests parent;
            public CountRequests Parent => parent;

            int value;
            public int Value { get => value; set { if (value != this.value) { this.value = value; foreach (var r in Dependants.Values) r.Value = value; } } }

            /// <summary>
            /// Keyed by a fresh Guid string per handle, so each handle can be removed on its own
            /// even when several share this filter.
            /// </summary>
            Dictionary<string, EntryCount> dependants = new Dictionary<string, EntryCount>();
            public Dictionary<string, EntryCount> Dependants => dependants;

            CriteriaOperator filter;
            public CriteriaOperator Filter { get => filter; set => filter = value; }

            System.Threading.Timer timer;
            public System.Threading.Timer Timer { get => timer; set => timer = value; }

            public CountRequest(CountRequests parent)
            {
                this.parent = parent;
            }
        }

        /// <summary>
        /// Static, so TestDataAccessMethods is serialized across all instances while it switches
        /// the static DataServiceMode.
        /// </summary>
        static object sw_lock = new object();

        bool disposed;

        ConnectionAddon addon;
        public ConnectionAddon Addon { get => addon; private set => addon = value; }

        Dictionary<int, CountRequests> requests = new Dictionary<int, CountRequests>();
        /// <summary>
        /// Keys are either a boxed view id or a CountRequest, matched with object.Equals, so two
        /// boxed ints of the same value count as one key.
        /// </summary>
        LinkedList<(object, Action)> workQueue = new LinkedList<(object, Action)>();

        /// <summary>
        /// True while a worker task drains the queue; set in QueueWork and cleared by the worker
        /// under the lock when it finds the queue empty, so at most one worker runs at a time.
        /// </summary>
        bool runningWorkQueue = false;
        Random rnd = new Random();

        public EntryCountManager(ConnectionAddon addon)
        {
            Addon = addon;

            // Registration goes through UI_Invoke, so it runs on the dispatcher thread, and
            // through WeakEventManager, which holds the handler weakly.
            UI_Invoke(addon.ERPConnection, Instance_NotificationEvent_Invoke);
        }

        void Instance_NotificationEvent(object sender, NotificationEventArgs e)
        {
            if (disposed) return;

            // Each set holds string values from notifications of one type; dataChanged skips views
            // already in viewsUpdated, so a view that both changed and got new data is only
            // invalidated.
            var viewsUpdated = new HashSet<string>(e.Notifications.Where(a => a.Type == NotificationType.View && a.Values.ContainsKey(GridDataSource.KEY_VIEW_REF)).Select(a => a.Values[GridDataSource.KEY_VIEW_REF]));
            var viewEntriesUpdated = new HashSet<string>(e.Notifications.Where(a => a.Type == NotificationType.ViewEntry && a.Values.ContainsKey(GridDataSource.KEY_VIEW_ID)).Select(a => a.Values[GridDataSource.KEY_VIEW_ID]));
            var dataChanged = new HashSet<string>(e.Notifications.Where(a => a.Type == NotificationType.EntryUpdate && a.Values.ContainsKey(GridDataSource.KEY_VIEW_REF) && !viewsUpdated.Contains(a.Values[GridDataSource.KEY_VIEW_REF])).Select(a => a.Values[GridDataSource.KEY_VIEW_REF]));
            var applicationAccessUpdate = new HashSet<string>(e.Notifications.Where(a => a.Type == NotificationType.Application && a.Values.ContainsKey(GridDataSource.KEY_VIEW_REF)).Select(a => a.Values[GridDataSource.KEY_VIEW_REF]));

            if (viewsUpdated.Count > 0 || dataChanged.Count > 0 || viewEntriesUpdated.Count > 0 || applicationAccessUpdate.Count > 0)
            {
                // The scan runs on the thread pool; inside it the loop only sets values or queues
                // work, and the slow reloads and counts happen later on the queue worker.
                Task.Run(() =>
                {
                    lock (this)
                    {
                        foreach (var r in requests)
                        {
                            // A notice names a view by its table reference (ViewRef), compared with
                            // the loaded view's (a view not loaded matches none), or by its id
                            // (ViewId), compared with the key; as strings because notification
                            // values are strings. The checks are exclusive, in this order: a
                            // changed view invalidates its counts, changed data reloads the view
                            // and then recounts, and otherwise only an entry or access change on a
                            // loaded view triggers a recount.
                            if (viewsUpdated.Contains(r.Value.View?.Actions.ViewRef.ToString()))
                            {
                                // With View null, every later UpdateViewEntryCount for this view
                                // yields -1 as well.
                                r.Value.View = null;
                                r.Value.Requests.ForEach(a => a.Value = -1);
                            }
                            else if (dataChanged.Contains(r.Value.View?.Actions.ViewRef.ToString()))
                            {
                                // Keyed by the view id, so a burst of data notifications for one
                                // view leaves one pending reload.
                                QueueWork(r.Key, () =>
                                {
                                    try
                                    {
                                        // The view is fetched outside the lock because it is a
                                        // blocking server call; any failure leaves View null.
                                        r.Value.View = Addon.ERPConnection.GetViews(r.Key).FirstOrDefault();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.WriteException(ex);
                                        r.Value.View = null;
                                    }

                                    // The lock is taken again because RequestEntryCount and
                                    // ReleaseEntryCount may have changed Requests during the
                                    // fetch.
                                    lock (this)
                                    {
                                        if (r.Value.View != null)
                                            r.Value.Requests.ForEach(a => { QueueWork(a, () => UpdateViewEntryCount(a)); });
                                        else
                                            r.Value.Requests.ForEach(a => a.Value = -1);
                                    }
                                });
                            }
                            else if (r.Value.View != null)
                            {
                                // The view id and the application id are compared as strings, like
                                // the notification values; a null ApplicationId becomes an empty
                                // string.
                                if (!viewEntriesUpdated.Contains(r.Key.ToString()) && !applicationAccessUpdate.Contains(r.Value.View.ApplicationId?.ToString() ?? string.Empty))
                                    continue;

                                r.Value.Requests.ForEach(a => { QueueWork(a, () => UpdateViewEntryCount(a)); });
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Because pending work for the same key is dropped first, three notifications in a row for
        /// one CountRequest leave a single count job; the nested lock in DequeueWork re-enters the
        /// monitor already held here.
        /// </summary>
        void QueueWork(object id, Action action)
        {
            lock (this)
            {
                DequeueWork(id);

                workQueue.AddLast((id, action));

                if (!runningWorkQueue)
                {
                    runningWorkQueue = true;
                    Task.Run(WorkQueue_Invoke);
                }
            }
        }

        void DequeueWork(object id)
        {
            lock (this)
            {
                var node = workQueue.First;
                while (node != null)
                {
                    var next = node.Next;
                    if (object.Equals(node.Value.Item1, id))
                        workQueue.Remove(node);
                    node = next;
                }
            }
        }

        /// <summary>
        /// The first job waits 0 to 4999 ms, and any QueueWork for the same key during that wait
        /// replaces the earlier job; after that jobs run one at a time with up to 99 ms between
        /// them.
        /// </summary>
        void WorkQueue_Invoke()
        {
            Thread.Sleep(rnd.Next(5000));

            while (true)
            {
                Action action;

                lock (this)
                {
                    if (workQueue.Count == 0)
                    {
                        runningWorkQueue = false;
                        break;
                    }

                    action = workQueue.First.Value.Item2;
                    workQueue.RemoveFirst();
                }

                // The action runs outside the lock, so a slow count does not block requests or
                // releases; actions take the lock themselves where they touch shared state.
                action();

                Thread.Sleep(rnd.Next(100));
            }
        }

        /// <summary>
        /// Returns a handle whose Value starts with the last known shared count and updates as new
        /// counts arrive; -1 is handed back when setup or filter parsing fails.
        /// </summary>
        public EntryCount RequestEntryCount(int viewId, string filter, ERPView view = null)
        {
            lock (this)
            {
                if (!requests.ContainsKey(viewId))
                {
                    try
                    {
                        var viewRequests = new CountRequests();
                        // An exception inside this lambda faults the task rather than reaching the
                        // catch below; a view that cannot be found makes the task return null
                        // instead of a subscription.
                        viewRequests.LockTask = Task.Run(async () =>
                        {
                            viewRequests.View = view ?? (await Addon.ERPConnection.GetViewsAsync(viewId)).FirstOrDefault();

                            if (viewRequests.View == null)
                                return null;

                            return await Addon.ERPConnection.RequestViewNotificationsAsync(viewRequests.View.Actions.ViewRef);
                        });
                        requests[viewId] = viewRequests;
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        return new EntryCount(() => { }) { Value = -1 };
                    }
                }

                CountRequests cReqs = requests[viewId];

                try
                {
                    // A null or empty filter means the whole view is counted; otherwise the parsed
                    // criteria pass through GridDateFilterSubstitutor with the addon's custom
                    // filter functions before being compared with existing requests.
                    var dynValue = !String.IsNullOrEmpty(filter) ? GridDateFilterSubstitutor.Substitute(CriteriaOperator.Parse(filter), Addon?.CustomFilterFunctions) : null;

                    var request = cReqs.Requests.FirstOrDefault(rq => object.Equals(rq.Filter, dynValue));
                    if (request == null)
                    {
                        request = new CountRequest(cReqs) { Filter = dynValue };
                        cReqs.Requests.Add(request);

                        // If LockTask has already finished, the continuation runs at once; a
                        // faulted or cancelled LockTask queues no count for this request.
                        cReqs.LockTask.ContinueWith(t =>
                        {
                            QueueWork(request, () => UpdateViewEntryCount(request));
                        }, TaskContinuationOptions.OnlyOnRanToCompletion);
                    }

                    var dependantId = Guid.NewGuid().ToString();

                    // Starting from request.Value lets a second caller with the same filter get
                    // the current count immediately instead of waiting for a new one.
                    var res = new EntryCount(() => { ReleaseEntryCount(request, dependantId); }) { Value = request.Value };
                    request.Dependants[dependantId] = res;
                    return res;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    return new EntryCount(() => { }) { Value = -1 };
                }
                finally
                {
                    // Runs on every path: if a brand-new view entry ends up with no requests, for
                    // example because the filter failed to parse, cleanup removes that entry
                    // again.
                    CleanupRequests();
                }
            }
        }

        void ReleaseEntryCount(CountRequest request, String dependantId)
        {
            lock (this)
            {
                request.Dependants.Remove(dependantId);
                CleanupRequests();
            }
        }

        /// <summary>
        /// Callers hold the lock. The map is copied first because entries are removed while
        /// looping; requests without dependants lose their pending work, and a view left with no
        /// requests has its subscription disposed and its queued reload dropped.
        /// </summary>
        void CleanupRequests()
        {
            var hashedRequests = requests.ToArray();

            foreach (var request in hashedRequests)
            {
                var requestsList = request.Value.Requests.Where(r => r.Dependants.Count == 0).ToArray();

                foreach (var countRequest in requestsList)
                {
                    DequeueWork(countRequest);
                    request.Value.Requests.Remove(countRequest);
                }

                if (request.Value.Requests.Count == 0)
                {
                    try
                    {
                        // Result blocks until LockTask finishes; a faulted task throws here and is
                        // only logged as a warning.
                        request.Value.LockTask.Result?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteWarnException(ex);
                    }
                    request.Value.LockTask = null;
                    DequeueWork(request.Key);
                    requests.Remove(request.Key);
                }
            }
        }

        /// <summary>
        /// The view is read under the lock but counted outside it; -1 results when the view is
        /// missing, no query is available or counting throws. Setting Value raises PropertyChanged
        /// on the queue worker thread, not on the UI thread.
        /// </summary>
        void UpdateViewEntryCount(CountRequest countRequest)
        {
            try
            {
                ERPView view;

                lock (this)
                {
                    view = countRequest.Parent.View;

                    if (view == null)
                    {
                        countRequest.Value = -1;
                        return;
                    }
                }

                // Without a filter the queryable is counted directly; with one, the count goes
                // through the filtered data service built from the same query result.
                var queryRes = Addon.ERPConnection.GetViewQuerable(view.Info, view.Actions.ViewRef);
                var viewQuery = queryRes?.Queryable;

                int v;

                if (queryRes == null)
                    v = -1;
                else if (countRequest.Filter == null)
                    v = viewQuery.Count();
                else
                    v = DataSourceHelpers.GetFilteredDataService(queryRes, countRequest.Filter).Count();

                lock (this)
                {
                    countRequest.Value = v;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                // This assignment is under the lock, like the one on the success path.
                lock (this)
                {
                    countRequest.Value = -1;
                }
            }
        }

        /// <summary>
        /// Runs both count methods under each DataServiceMode from 0 to 4, each time one warm-up
        /// call followed by N timed calls, then restores the previous mode.
        /// </summary>
        void TestDataAccessMethods(CountRequest countRequest)
        {
            lock (sw_lock)
            {
                var oldSvc = ERPServerRESTConnection.DataServiceMode;

                int N = 10;
                for (var i_N = 0; i_N < 5; i_N++)
                {
                    ERPServerRESTConnection.DataServiceMode = i_N;

                    Stopwatch sw = new Stopwatch();

                    sw.Start();
                    PerfTest1(countRequest);
                    sw.Stop();

                    sw.Restart();
                    for (int i = 0; i < N; i++)
                        PerfTest1(countRequest);
                    sw.Stop();
                }

                for (var i_N = 0; i_N < 5; i_N++)
                {
                    ERPServerRESTConnection.DataServiceMode = i_N;

                    Stopwatch sw = new Stopwatch();

                    sw.Start();
                    PerfTest2(countRequest);
                    sw.Stop();

                    sw.Restart();
                    for (int i = 0; i < N; i++)
                        PerfTest2(countRequest);
                    sw.Stop();
                }

                ERPServerRESTConnection.DataServiceMode = oldSvc;
            }
        }

        /// <summary>
        /// The disposed flag makes notifications that arrive before the handler removal has run on
        /// the dispatcher do nothing; each subscription disposal waits for its LockTask.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                disposed = true;

                UI_Invoke(Addon.ERPConnection, a => WeakEventManager<ERPConnection, NotificationEventArgs>.RemoveHandler(a, nameof(ERPConnection.Notifications), Instance_NotificationEvent));

                foreach (var r in requests.Values)
                {
                    try
                    {
                        r.LockTask.Result?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteWarnException(ex);
                    }
                    r.LockTask = null;
                }

                requests.Clear();
            }
        }

        /// <summary>
        /// On the dispatcher thread the action runs at once, otherwise it is posted with
        /// BeginInvoke and runs later; a null refObj skips it, and exceptions are logged rather
        /// than thrown.
        /// </summary>
        void UI_Invoke<T>(T refObj, Action<T> action)
        {
            var uiAction = new Action(() =>
            {
                if (refObj != null)
                {
                    try
                    {
                        action?.Invoke(refObj);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            });

            if (Application.Current.Dispatcher.CheckAccess())
            {
                uiAction();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(uiAction);
            }
        }

        void Instance_NotificationEvent_Invoke(ERPConnection connection)
        {
            WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(connection, nameof(ERPConnection.Notifications), Instance_NotificationEvent);
        }

        /// <summary>
        /// Counts through the query provider; Parent.View must be loaded, since it is dereferenced
        /// without a check.
        /// </summary>
        int PerfTest1(CountRequest a)
        {
            var queryRes = Addon.ERPConnection.GetViewQuerable(a.Parent.View.Info, a.Parent.View.Actions.ViewRef);
            if (queryRes == null) return -1;
            if (a.Filter == null)
            {
                return queryRes.Queryable.Count();
            }
            else
            {
                return DataSourceHelpers.GetFilteredDataService(queryRes, a.Filter).Count();
            }
        }

        /// <summary>
        /// Same as PerfTest1 but loads every row into an array and takes its length, which allows
        /// the two ways of counting to be compared.
        /// </summary>
        int PerfTest2(CountRequest a)
        {
            var queryRes = Addon.ERPConnection.GetViewQuerable(a.Parent.View.Info, a.Parent.View.Actions.ViewRef);
            if (queryRes == null) return -1;
            if (a.Filter == null)
            {
                return queryRes.Queryable.ToArray().Length;
            }
            else
            {
                return DataSourceHelpers.GetFilteredDataService(queryRes, a.Filter).ToArray().Length;
            }
        }
    }
}
