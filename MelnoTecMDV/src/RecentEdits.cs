/*
 * Keeps one SystemConnection's recent-edits list as an observable item collection plus a matching
 * id set, both changed only while the collection is locked. Connection events drive it: a new
 * session reads the notification mode and reloads, and a lost session empties the list. Item
 * notifications either remove a deleted entry at once or schedule a throttled background reload.
 * Every reload or clear is followed by OnStructureChanged on the connection's RecentEditsRootItem,
 * and Dispose empties the lists and detaches all three handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TorroNix.SystemItems;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix
{
    class RecentEdits : IDisposable
    {
        /// <summary>
        /// True while a background recompute is scheduled. RecomputeEvent reads and sets it under
        /// lock(this), so at most one task is queued at a time.
        /// </summary>
        private bool m_Recalculating = false;
        /// <summary>
        /// When the last scheduled reload started; Recompute uses it to keep reloads at least 5
        /// seconds apart.
        /// </summary>
        private DateTime m_LastUpdate;
        /// <summary>
        /// Taken from the session permissions. When it is set, MODIFIED notifications and MOVED
        /// notifications for unlisted items trigger a full reload.
        /// </summary>
        private bool m_strictNotify = false;
        private SystemConnection m_conn;
        private Random m_Rand = new Random();

        /// <summary>
        /// Mirrors the ids in m_items for quick lookups; both must change together under
        /// lock(Items).
        /// </summary>
        private readonly HashSet<string> m_Ids = new HashSet<string>();
        private readonly ObservableCollection<BaseItem> m_items = new ObservableCollection<BaseItem>();

        public RecentEdits(SystemConnection connection)
        {
            this.m_conn = connection;
            this.Connection.ItemNotifications += Notification;
            this.Connection.NewSession += OnNewSession;
            this.Connection.SessionLost += OnSessionLost;
        }

        /// <summary>
        /// All notifications in a batch fold into one flag, so a batch schedules at most one
        /// reload. Deleting a listed item is applied immediately and still schedules a reload so
        /// Reload can refill the list.
        /// </summary>
        private void Notification(object sender, DMSItemNotificationEventArgs e)
        {
            bool reload = false;
            foreach (var not in e.Notifications)
            {
                switch (not.Type)
                {
                    // When documents are modified, check if the SME suppresses these notifications
                    case DMSItemNotification.NotificationType.MODIFIED:
                        if (m_strictNotify)
                        {
                            // Don't rely on the modified notifications in this case;
                            // Just schedule a full reload (but only once)
                            reload = true;
                        }
                        break;
                    // When a document is deleted, remove it from this list immediately
                    case DMSItemNotification.NotificationType.DELETED:
                        lock (this.Items)
                        {
                            if (this.ItemIds.Contains(not.ItemId))
                            {
                                var item = Items.FirstOrDefault(it => it.Id == not.ItemId);
                                Items.Remove(item);
                                ItemIds.Remove(not.ItemId);
                                reload = true;
                            }
                        }
                        break;
                    // If a whole folder is dropped (well, cut and pasted), treat that like document modification
                    case DMSItemNotification.NotificationType.MOVED:
                        if (m_strictNotify && (!ItemIds.Contains(not.ItemId)))
                        {
                            reload = true;
                        }
                        break;
                    // When a transaction caused items to be modified, recompute from database
                    case DMSItemNotification.NotificationType.TRANSACTED:
                        reload = true;
                        break;
                }                
            }
            if(reload)
            {
                RecomputeEvent();
            }
        }

        /// <summary>
        /// Events may be raised from several threads and handled in parallel.
        /// Recomputing when many files are added at once would scan the DMS for every single added file.
        /// By scheduling the scan, we prevent multiple unnecessary scans
        /// </summary>
        private void RecomputeEvent()
        {
            // semaphore
            lock (this)
            {
                // only update when nobody else is updating
                if (!m_Recalculating)
                {
                    // Recompute clears this flag before it calls Reload, so notifications that
                    // arrive during a reload schedule another pass instead of being dropped.
                    m_Recalculating = true;
                    Action recompute = Recompute;
#pragma warning disable CS4014 // Da auf diesen Aufruf nicht gewartet wird, wird die Ausführung der aktuellen Methode fortgesetzt, bevor der Aufruf abgeschlossen ist.								
                    Task.Run(recompute);
#pragma warning restore CS4014 // Da auf diesen Aufruf nicht gewartet wird, wird die Ausführung der aktuellen Methode fortgesetzt, bevor der Aufruf abgeschlossen ist.
                }
            }
        }

        private void OnSessionLost(object sender, SessionLostEventArgs e)
        {
            lock (this.Items)
            {
                this.Items.Clear();
                this.ItemIds.Clear();
            }
            this.Connection.RecentEditsRootItem.OnStructureChanged();
        }

        public void Reload()
        {
            lock (Items)
            {
                // Comparing with true makes a missing configuration count as no permission.
                if (this.Connection.Configuration?.HasPermission(DMSConnection.RECENT_EDITS) == true)
                {
                    // The fetch runs while the lock is held, so deletions and session loss wait
                    // until the list has been replaced.
                    IEnumerable<FileSystemEntryItem> fsentries = this.Connection.GetRecentEdits();
                    this.Items.Clear();
                    this.ItemIds.Clear();
                    if ((fsentries != null) && (fsentries.Any()))
                    {
                        foreach (var result in fsentries)
                        {
                            this.ItemIds.Add(result.Id);
                            this.Items.Add(result);
                        }
                    }
                }
                else
                {
                    // Without permission, the list is cleared only if it holds items; the
                    // structure change below is raised either way.
                    if (ItemIds.Count > 0)
                    {
                        this.Items.Clear();
                        this.ItemIds.Clear();
                    }
                }
            }
            this.Connection.RecentEditsRootItem.OnStructureChanged();
        }

        private void OnNewSession(object sender, EventArgs e)
        {
            // Any missing link in the configuration chain yields false.
            m_strictNotify = this.m_conn?.Configuration?.Permissions?.Contains(DMSConnection.NO_RECENT_EDIT_NOTIFY) ?? false;
            // scan again on login
            this.Reload();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does work: it detaches the handlers so the connection no longer
        /// calls into this object.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Items.Clear();
                this.ItemIds.Clear();
                this.Connection.ItemNotifications -= Notification;
                this.Connection.NewSession -= OnNewSession;
                this.Connection.SessionLost -= OnSessionLost;
            }
        }

        public SystemConnection Connection
        {
            get
            {
                return this.m_conn;
            }
        }

        public HashSet<string> ItemIds
        {
            get
            {
                return this.m_Ids;
            }
        }

        public ObservableCollection<BaseItem> Items
        {
            get
            {
                return this.m_items;
            }
        }

        /// <summary>
        /// Runs as a thread-pool task. A call within 5 seconds of the previous update sleeps for
        /// the rest of that interval; for example, 1.5 seconds after the last update it sleeps 3.5
        /// seconds. Otherwise it sleeps a random 0 to 999 milliseconds. The timestamp and flag are
        /// set before Reload, so the spacing is measured between reload starts.
        /// </summary>
        private void Recompute()
        {
            // only recompute at most once per 5 seconds
            TimeSpan sinceLast = DateTime.Now - this.m_LastUpdate;
            if (sinceLast.TotalMilliseconds < 5000)
            {
                Thread.Sleep(5000 - (int)sinceLast.TotalMilliseconds);
            }
            else
            {
                // wait 0-1 seconds for other threads to settle MSGs
                Thread.Sleep(this.m_Rand.Next(1000));
            }
            m_LastUpdate = DateTime.Now;
            m_Recalculating = false;
            this.Reload();
        }
    }
}
