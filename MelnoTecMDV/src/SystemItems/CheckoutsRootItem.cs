/*
 * Acts as the "Checked Out" folder under a connection's root. Its content view joins a private
 * list with the connection's checkout items from CheckoutManager. The private list holds the
 * remote-checkouts subfolder, but only while remote checkouts exist. The combined collection is
 * built on first request and shared by all open views, with _numWatchers counting them. When the
 * last view closes, the collections are dropped and the weak handler on the remote-checkout list
 * is removed. The tree view gets only the private list, so it shows the remote subfolder but not
 * single checkouts.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.SystemItems
{
    class CheckoutsRootItem : VirtualFolderItem
    {
        public CheckoutsRootItem(SystemConnection conn)
            : base(conn, "Checkouts")
        {
            // The remote subfolder is made once per instance and reused each time the child lists
            // are rebuilt.
            _remoteroot = new RemoteCheckoutsRootItem(conn);
            _remoteroot.Parent = this;
            NumChildren = 0;
            IconName = "icon_userdir";
        }

        public override string Name => tr._("_Checked_Out");

        public override void SetName(IParentWindow pwin, string value)
        {
            // not applicable
        }

        public override BaseItem Parent {
            // Falls back to the connection's root item until a parent is assigned.
            get => base.Parent ?? Connection.RootItem;
            set => base.Parent = value;
        }

        /// <summary>
        /// Counts one container only while the remote subfolder has children.
        /// </summary>
        public override uint NumContainers => (uint)(RemoteCheckoutsRootItem.NumChildren > 0 ? 1 : 0);
        public RemoteCheckoutsRootItem RemoteCheckoutsRootItem => _remoteroot;

        private Collections.CompositeCollection<BaseItem> _childs;
        private ObservableCollection<BaseItem> _myitems;
        /// <summary>
        /// Number of collections handed out by GetChildItems whose viewClosed callback has not yet
        /// run.
        /// </summary>
        private int _numWatchers = 0;
        private RemoteCheckoutsRootItem _remoteroot;

        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {
            if (mode == ViewMode.ContentViewStructure)
                return Task.FromResult<IBaseItemCollection>(EmptyList);

            // With no checkout connection registered for this connection there are no children.
            if (!CheckoutManager.Connections.ContainsKey(Connection))
                return Task.FromResult<IBaseItemCollection>(EmptyList);

            if (mode == ViewMode.ContentView || mode == ViewMode.TreeView)
            {
                CheckoutConnection cc = CheckoutManager.Connections[Connection];
                // The lock guards _childs, _myitems and _numWatchers against a concurrent build or
                // a close callback.
                lock (this)
                {
                    if (_childs == null)
                    {
                        _childs = new Collections.CompositeCollection<BaseItem>();

                        _myitems = new ObservableCollection<BaseItem>();
                        if (cc.RemoteCheckouts.Count > 0)
                            _myitems.Add(_remoteroot);
                        // A weak handler keeps _myitems in step with whether remote checkouts
                        // exist, without the checkout list holding this folder alive.
                        System.Windows.WeakEventManager<System.Collections.ObjectModel.ObservableCollection<BaseItem>, System.Collections.Specialized.NotifyCollectionChangedEventArgs>.AddHandler(cc.RemoteCheckouts, "CollectionChanged", RemoteCheckouts_CollectionChanged);
                        _childs.AddCollection(_myitems);
                        _childs.AddCollection(cc.CheckoutItems);
                    }
                    // Counted for both the content and tree views, so each returned collection's
                    // viewClosed must run once to balance it.
                    _numWatchers++;
                    if (mode == ViewMode.ContentView)
                        return Task.FromResult<IBaseItemCollection>(new Collections.WrappedBaseItemCollection(_childs, viewClosed: () =>
                        {
                            lock (this)
                            {
                                _numWatchers--;
                                if (_numWatchers <= 0)
                                {
                                    _childs = null;
                                    _myitems = null;
                                    System.Windows.WeakEventManager<System.Collections.ObjectModel.ObservableCollection<BaseItem>, System.Collections.Specialized.NotifyCollectionChangedEventArgs>.RemoveHandler(cc.RemoteCheckouts, "CollectionChanged", RemoteCheckouts_CollectionChanged);
                                    // Reset to zero so surplus close callbacks cannot leave the
                                    // count negative.
                                    _numWatchers = 0;
                                }
                            }
                        }));

                    // The tree view gets only the private list, never the individual checkout
                    // items.
                    return Task.FromResult<IBaseItemCollection>(new Collections.WrappedBaseItemCollection(_myitems, viewClosed: () =>
                    {
                        lock (this)
                        {
                            _numWatchers--;
                            if (_numWatchers <= 0)
                            {
                                _childs = null;
                                _myitems = null;
                                System.Windows.WeakEventManager<System.Collections.ObjectModel.ObservableCollection<BaseItem>, System.Collections.Specialized.NotifyCollectionChangedEventArgs>.RemoveHandler(cc.RemoteCheckouts, "CollectionChanged", RemoteCheckouts_CollectionChanged);
                                _numWatchers = 0;
                            }
                        }
                    }));
                }
            }
            else
                return Task.FromResult<IBaseItemCollection>(EmptyList);
        }

        private void RemoteCheckouts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ObservableCollection<BaseItem> myItems;
            lock (this)
            {
                // The list is read under the lock and changed outside it; null means no view is
                // open, and the event is then ignored.
                myItems = _myitems;
            }

            var cc = CheckoutManager.Connections[Connection];
            if (cc == null || myItems == null)
                return;

            if (cc.RemoteCheckouts.Count > 0)
            {
                // The Contains check stops the subfolder from being added twice when several
                // changes arrive while checkouts exist.
                if (!myItems.Contains(_remoteroot))
                    myItems.Add(_remoteroot);
            }
            else
            {
                myItems.Remove(_remoteroot);
            }
        }

        public override bool HasChildren(ViewMode mode)
        {
            if (!CheckoutManager.Connections.ContainsKey(Connection))
                return false;

            // In both views, a remote subfolder with children is enough to report children.
            if (mode == ViewMode.TreeView || mode == ViewMode.ContentView)
                if (RemoteCheckoutsRootItem.NumChildren > 0)
                    return true;
            
            if (mode == ViewMode.ContentView)
            {
                // check if some checkouts are present
                CheckoutConnection cc = CheckoutManager.Connections[Connection];
                // The content view also reports children when local checkouts exist.
                return cc.Checkouts.Count > 0;
            }
            return false;
        }
        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            // The tree view shows only the remote subfolder, the content view shows every child,
            // and other modes show none.
            if (mode == ViewMode.TreeView)
                return item is RemoteCheckoutsRootItem;
            else
                return mode == ViewMode.ContentView;
        }

        protected override uint SortLevel => 65636;
    }
}
