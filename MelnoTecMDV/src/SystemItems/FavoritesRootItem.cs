/*
 * A virtual folder node whose children are the connection's favorites, shown only in content view;
 * other view modes get an empty list and report no children. When no parent was assigned it hangs
 * itself under the connection's root item, and renaming is silently ignored.
 */
using TorroNix.Collections;
using MelnoTec.Common;

namespace TorroNix.SystemItems
{
  internal class FavoritesRootItem : VirtualFolderItem
  {
    public FavoritesRootItem(SystemConnection conn)
      : base(conn, "$FavoritesRoot") 
    {
      NumChildren = 0;
      IconName = "fav";
    }

    #region implement BaseItem

    public override string Name { get { return tr._("Merkliste"); } }

    public override void SetName(MelnoTec.DMS.ClientPlugin.API.IParentWindow pwin, string value)
    {
      // disallow renaming this node
    }

    public override BaseItem Parent 
    { 
      // Falls back to the connection's root item so the node always has a parent, even before one
      // is set.
      get { return base.Parent ?? Connection.RootItem; } 
      set { base.Parent = value; }
    }

    public override System.Threading.Tasks.Task<IBaseItemCollection> GetChildItems(ViewMode mode)
    {
      if (mode != ViewMode.ContentView)
        return System.Threading.Tasks.Task.FromResult<IBaseItemCollection>(BaseItem.EmptyList);
      return System.Threading.Tasks.Task.FromResult<IBaseItemCollection>(
        new WrappedBaseItemCollection(Connection.Favorites.Items, null));
    }

    public override bool HasChildren(ViewMode mode)
    {
      // Reads the live favorites count on every call, so the expand marker follows additions and
      // removals without any cached state.
      return mode == ViewMode.ContentView && Connection.Favorites.Items.Count > 0;
    }

    public override bool VisibleChild(ViewMode mode, BaseItem item)
    {
      return mode == ViewMode.ContentView;
    }

    protected override uint SortLevel {
      get { return 65736; }
    }

    #endregion
  }
}
