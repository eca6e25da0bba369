/*
 * A virtual folder that lists other users' checkouts for this connection, taken from
 * CheckoutManager's entry for the connection. A connection with no entry, or any mode other than
 * content view, gives an empty list and no children. Its parent is always the connection's
 * checkouts root item.
 */
using System.Threading.Tasks;

using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.SystemItems
{
    internal class RemoteCheckoutsRootItem : VirtualFolderItem
    {
        public RemoteCheckoutsRootItem(SystemConnection conn)
            : base(conn, "00003")
        {
            NumChildren = 0;
            NumContainers = 0;
            IconName = "RemoteCheckoutsRoot";
        }

        /// <summary>
        /// The setter discards any value, so the parent cannot be changed.
        /// </summary>
        public override BaseItem Parent { get => Connection.CheckoutsRootItem; set { } }

        /// <summary>
        /// The count is read from the manager on each access: an entry holding four remote
        /// checkouts gives 4, and a connection with no entry gives 0.
        /// </summary>
        public override uint NumChildren => CheckoutManager.Connections.ContainsKey(Connection) ? (uint)CheckoutManager.Connections[Connection].RemoteCheckouts.Count : 0;

        public override string Name => tr._("Fremde Auscheckungen");

        public override void SetName(IParentWindow pwin, string value)
        {
        }

        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {
            if (mode != ViewMode.ContentView)
                return Task.FromResult<IBaseItemCollection>(BaseItem.EmptyList);

            // The key is checked before it is used as an index, so a connection the manager does
            // not track gets an empty list.
            if (!CheckoutManager.Connections.ContainsKey(Connection))
                return Task.FromResult<IBaseItemCollection>(BaseItem.EmptyList);

            return Task.FromResult<IBaseItemCollection>(new WrappedBaseItemCollection(CheckoutManager.Connections[Connection].RemoteCheckouts));
        }

        public override bool HasChildren(ViewMode mode)
        {
            if (mode != ViewMode.ContentView)
                return false;

            if (!CheckoutManager.Connections.ContainsKey(Connection))
                return false;

            // This is true only in content view, when an entry exists and holds at least one
            // remote checkout.
            return CheckoutManager.Connections[Connection].RemoteCheckouts.Count > 0;
        }

        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            return mode == ViewMode.ContentView;
        }

        protected override uint SortLevel => 0x10064;
    }

}
