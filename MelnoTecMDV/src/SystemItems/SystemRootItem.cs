/*
 * Acts as the invisible top of the item tree and re-raises the events of system connections
 * through its own five Connection* events, so listeners subscribe once here instead of on each
 * connection. With a connection passed in, it serves just that connection and shows that
 * connection's root item as its one child. With null, it covers the connections in
 * SystemConnection.Connections and follows connections announced later through the static
 * RootItemAdded and RootItemRemoved events. Each private On* handler forwards one connection event
 * unchanged, and Dispose detaches the handlers again.
 */
using System;
using System.Threading.Tasks;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;

using TorroNix.Collections;

namespace TorroNix.SystemItems
{
    class SystemRootItem : BaseItem, IDisposable
    {
        /// <summary>
        /// The base gets a null connection, and the connection field alone decides the mode. The
        /// early return keeps a single-connection root out of the static add and remove events, so
        /// it follows no other connection.
        /// </summary>
        public SystemRootItem(SystemConnection rootConnection):
            base(null, ap.atn(56715605))
        {
            connection = rootConnection;
            if (connection != null)
            {
                connection.SessionLost += new EventHandler<SessionLostEventArgs>(OnSessionLost);
                connection.NewSession += new EventHandler(OnNewSession);
                connection.DiskQuotaInformation += new EventHandler<DMSDiskQuotaNotificationArgs>(OnDiskQuotaInformation);
                connection.DMSInformation += new EventHandler<DMSStringEventArgs>(OnDMSInformation);
                connection.FolderAccessDenied += new EventHandler<DataEventArgs<BaseItem>>(OnFolderAccessDenied);
                return;
            }
            // A static event holds strong references to its handlers' targets, so both handlers
            // are wrapped by MakeWeak. Each is paired with a delegate that takes the wrapper off
            // the static event again.
            SystemConnection.RootItemAdded += EventHandlerExt.MakeWeak<DataEventArgs<BaseItem>>(new EventHandler<DataEventArgs<BaseItem>>(OnRootItemAdded), delegate(EventHandler<DataEventArgs<BaseItem>> handler)
            {
                SystemConnection.RootItemAdded -= handler;
            });
            // When a root item goes away, the five handlers come off its connection. A new
            // delegate instance removes the earlier one because delegate equality compares target
            // and method.
            SystemConnection.RootItemRemoved += EventHandlerExt.MakeWeak<DataEventArgs<BaseItem>>(delegate(object sender, DataEventArgs<BaseItem> e)
            {
                e.Data.Connection.SessionLost -= new EventHandler<SessionLostEventArgs>(OnSessionLost);
                e.Data.Connection.NewSession -= new EventHandler(OnNewSession);
                e.Data.Connection.DiskQuotaInformation -= new EventHandler<DMSDiskQuotaNotificationArgs>(OnDiskQuotaInformation);
                e.Data.Connection.DMSInformation -= new EventHandler<DMSStringEventArgs>(OnDMSInformation);
                e.Data.Connection.FolderAccessDenied -= new EventHandler<DataEventArgs<BaseItem>>(OnFolderAccessDenied);
            }, delegate(EventHandler<DataEventArgs<BaseItem>> handler)
            {
                SystemConnection.RootItemRemoved -= handler;
            });
            // Connections already present at construction are subscribed here; later ones arrive
            // through OnRootItemAdded.
            foreach (SystemConnection systemConnection in SystemConnection.Connections)
            {
                systemConnection.SessionLost += new EventHandler<SessionLostEventArgs>(OnSessionLost);
                systemConnection.NewSession += new EventHandler(OnNewSession);
                systemConnection.DiskQuotaInformation += new EventHandler<DMSDiskQuotaNotificationArgs>(OnDiskQuotaInformation);
                systemConnection.DMSInformation += new EventHandler<DMSStringEventArgs>(OnDMSInformation);
                systemConnection.FolderAccessDenied += new EventHandler<DataEventArgs<BaseItem>>(OnFolderAccessDenied);
            }
        }

        /// <summary>
        /// These re-raise the matching SystemConnection events, and the sender handed to listeners
        /// is the connection that raised the event, not this item.
        /// </summary>
        public event EventHandler<SessionLostEventArgs> ConnectionSessionLost;

        public event EventHandler ConnectionNewSession;

        public event EventHandler<DMSDiskQuotaNotificationArgs> ConnectionDiskQuotaInformation;

        public event EventHandler<DMSStringEventArgs> ConnectionShowDMSInformation;

        public event EventHandler<DataEventArgs<BaseItem>> ConnectionFolderAccessDenied;

        private void OnFolderAccessDenied(object sender, DataEventArgs<BaseItem> e)
        {
            // Copying the event to a local first means a listener detaching between the null check
            // and the call can't cause a null invocation. The other forwarders follow the same
            // pattern.
            EventHandler<DataEventArgs<BaseItem>> eventHandler = this.ConnectionFolderAccessDenied;
            if (eventHandler == null)
            {
                return;
            }
            eventHandler(sender, e);
        }

        private void OnDMSInformation(object sender, DMSStringEventArgs e)
        {
            EventHandler<DMSStringEventArgs> eventHandler = this.ConnectionShowDMSInformation;
            if (eventHandler == null)
            {
                return;
            }
            eventHandler(sender, e);
        }

        private void OnDiskQuotaInformation(object sender, DMSDiskQuotaNotificationArgs e)
        {
            EventHandler<DMSDiskQuotaNotificationArgs> eventHandler = this.ConnectionDiskQuotaInformation;
            if (eventHandler == null)
            {
                return;
            }
            eventHandler(sender, e);
        }

        private void OnNewSession(object sender, EventArgs e)
        {
            EventHandler eventHandler = this.ConnectionNewSession;
            if (eventHandler == null)
            {
                return;
            }
            eventHandler(sender, e);
        }

        private void OnSessionLost(object sender, SessionLostEventArgs e)
        {
            EventHandler<SessionLostEventArgs> eventHandler = this.ConnectionSessionLost;
            if (eventHandler == null)
            {
                return;
            }
            eventHandler(sender, e);
        }

        /// <summary>
        /// Handlers are detached only on an explicit Dispose; the finalizer path just marks the
        /// item disposed. In the all-connections mode, only connections listed at the time of
        /// disposal are detached, and the static RootItemAdded and RootItemRemoved subscriptions
        /// are not touched here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.connection != null)
                    {
                        this.connection.SessionLost -= new EventHandler<SessionLostEventArgs>(this.OnSessionLost);
                        this.connection.NewSession -= new EventHandler(this.OnNewSession);
                        this.connection.DiskQuotaInformation -= new EventHandler<DMSDiskQuotaNotificationArgs>(this.OnDiskQuotaInformation);
                        this.connection.DMSInformation -= new EventHandler<DMSStringEventArgs>(this.OnDMSInformation);
                        this.connection.FolderAccessDenied -= new EventHandler<DataEventArgs<BaseItem>>(this.OnFolderAccessDenied);
                    }
                    else
                    {
                        foreach (SystemConnection systemConnection in SystemConnection.Connections)
                        {
                            systemConnection.SessionLost -= new EventHandler<SessionLostEventArgs>(this.OnSessionLost);
                            systemConnection.NewSession -= new EventHandler(this.OnNewSession);
                            systemConnection.DiskQuotaInformation -= new EventHandler<DMSDiskQuotaNotificationArgs>(this.OnDiskQuotaInformation);
                            systemConnection.DMSInformation -= new EventHandler<DMSStringEventArgs>(this.OnDMSInformation);
                            systemConnection.FolderAccessDenied -= new EventHandler<DataEventArgs<BaseItem>>(this.OnFolderAccessDenied);
                        }
                    }
                }
                // This is set on both paths, so a repeated Dispose does nothing.
                this.disposed = true;
            }
        }

        ~SystemRootItem()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The root has no label of its own and ignores renaming.
        /// </summary>
        public override string Name
        {
            get
            {
                return string.Empty;
            }
        }

        public override void SetName(IParentWindow pwin, string value)
        {
        }

        /// <summary>
        /// This hooks up a connection whose root item was announced after construction; it is
        /// reached through the weak RootItemAdded wrapper.
        /// </summary>
        private void OnRootItemAdded(object sender, DataEventArgs<BaseItem> e)
        {
            e.Data.Connection.SessionLost += new EventHandler<SessionLostEventArgs>(this.OnSessionLost);
            e.Data.Connection.NewSession += new EventHandler(this.OnNewSession);
            e.Data.Connection.DiskQuotaInformation += new EventHandler<DMSDiskQuotaNotificationArgs>(this.OnDiskQuotaInformation);
            e.Data.Connection.DMSInformation += new EventHandler<DMSStringEventArgs>(this.OnDMSInformation);
            e.Data.Connection.FolderAccessDenied += new EventHandler<DataEventArgs<BaseItem>>(this.OnFolderAccessDenied);
        }

        private void OnRootItemRemoved(object sender, DataEventArgs<BaseItem> e)
        {
            e.Data.Connection.SessionLost -= new EventHandler<SessionLostEventArgs>(this.OnSessionLost);
            e.Data.Connection.NewSession -= new EventHandler(this.OnNewSession);
            e.Data.Connection.DiskQuotaInformation -= new EventHandler<DMSDiskQuotaNotificationArgs>(this.OnDiskQuotaInformation);
            e.Data.Connection.DMSInformation -= new EventHandler<DMSStringEventArgs>(this.OnDMSInformation);
            e.Data.Connection.FolderAccessDenied -= new EventHandler<DataEventArgs<BaseItem>>(this.OnFolderAccessDenied);
        }

        /// <summary>
        /// Without a fixed connection, each entry of SystemConnection.ConnectionList is shown
        /// through its RootItem; with one, the single child is that connection's RootItem. Both
        /// results are already completed tasks.
        /// </summary>
        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {
            if (this.connection == null)
            {
                return Task.FromResult<IBaseItemCollection>(new ProxyBaseItemCollection<SystemConnection>(SystemConnection.ConnectionList, (SystemConnection systemConnection) => systemConnection.RootItem));
            }
            return Task.FromResult<IBaseItemCollection>(new BaseItemCollection { this.connection.RootItem });
        }

        /// <summary>
        /// This reports true for every view mode, whether or not any connection exists yet.
        /// </summary>
        public override bool HasChildren(ViewMode mode)
        {
            return true;
        }

        /// <summary>
        /// In the all-connections mode, an item passes only if it is the root item of its own
        /// connection, so deeper items are filtered out. item.Connection must not be null here.
        /// </summary>
        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            if (this.connection != null)
            {
                return item == this.connection.RootItem;
            }
            return item == item.Connection.RootItem;
        }

        protected override uint SortLevel
        {
            get { return 0u; }
        }

        /// <summary>
        /// Null selects the all-connections mode; the field is set only in the constructor.
        /// </summary>
        private SystemConnection connection;

        private bool disposed;
    }
}
