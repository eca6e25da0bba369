/*
 * A virtual folder that lists the connection's recent edits, but only in content view; other modes
 * get an empty list and no children. Renaming is ignored.
 */
using System;
using System.Threading.Tasks;

using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.SystemItems
{

    internal class RecentEditsRootItem : VirtualFolderItem
    {
        #region Constructor

        public RecentEditsRootItem(SystemConnection conn)
            : base(conn, "00002")
        {
            NumChildren = 0;
            IconName = "RecentEditsRoot";
        }

        #endregion

        public override String Name => tr._("Bearbeitungsübersicht");

        public override void SetName(IParentWindow pwin, string value)
        {
        }

        public override BaseItem Parent
        {
            // When no parent has been set, the connection's root item serves as parent.
            get => base.Parent ?? Connection.RootItem;
            set => base.Parent = value;
        }

        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {
            if (mode == ViewMode.ContentView)
                return Task.FromResult<IBaseItemCollection>(new WrappedBaseItemCollection(Connection.RecentEdits.Items));
            else
                return Task.FromResult<IBaseItemCollection>(BaseItem.EmptyList);
        }

        public override bool HasChildren(ViewMode mode)
        {
            // In content view with three recent edits this is true; in any other mode it is false
            // whatever the count.
            return mode == ViewMode.ContentView && Connection.RecentEdits.Items.Count > 0;
        }

        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            return mode == ViewMode.ContentView;
        }

        protected override uint SortLevel => 0x1012C;
    }

}
