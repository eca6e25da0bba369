/*
 * Describes the item tree a plug-in adds to the host. Each ISystemItem has an id, a name, an icon,
 * the set of areas it appears in, child items and an optional view control, and it returns
 * external actions asynchronously. ItemVisibility is a bit set, so one item can appear in several
 * areas, and HasChildItems takes such a set.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// Each area is its own bit: TreeViewStructure is 1, ContentViewStructure 4 (value 2 has no
    /// name), ContentView 8, ActionStructure 16 and RootMenu 32, and the later areas double from 64
    /// up to irrelevant at 131072.
    /// </summary>
    [Flags]
    public enum ItemVisibility
    {
        None = 0x00000000,
        TreeViewStructure = 0x00000001,
        ContentViewStructure = TreeViewStructure << 2,
        ContentView = ContentViewStructure << 1,
        ActionStructure = ContentView << 1,
        RootMenu = ActionStructure << 1,

        // Names the host (017) and the plug-ins use for the same areas.
        TreeStructure = TreeViewStructure,
        Tree = TreeViewStructure,
        TreeView = TreeViewStructure,
        ContentStructure = ContentViewStructure,
        ListView = ContentView,
        MainMenu = RootMenu,

        // Further areas and focus states named by the host and the plug-ins.
        SideBarNavigation = RootMenu << 1,
        View = SideBarNavigation << 1,
        Channels = View << 1,
        Search = Channels << 1,
        Favorites = Search << 1,
        System = Favorites << 1,
        ConnectionProperty = System << 1,
        ConnectionEditProperty = ConnectionProperty << 1,
        MainPage = ConnectionEditProperty << 1,
        MenuBarContainer = MainPage << 1,
        NodeWithoutChildren = MenuBarContainer << 1,
        irrelevant = NodeWithoutChildren << 1,

        /// <summary>
        /// All is -1, with every bit set, so it contains any area.
        /// </summary>
        All = -1
    }

    /// <summary>
    /// FileSource is 1 and FileDestination is 2, so an item can be both (3).
    /// </summary>
    [Flags]
    public enum SystemItemProperties
    {
        None = 0,

        FileSource = 1,
        FileDestination = FileSource << 1
    }

    public interface ISystemItem : System.ComponentModel.INotifyPropertyChanged
    {
        string Id { get; }

        string Name { get; set; }

        string IconName { get; }

        byte[] Icon { get; }

        ItemVisibility VisibleIn { get; }

        bool HasChildItems(ItemVisibility vis);

        ObservableCollection<ISystemItem> ChildItems { get; }

        bool ShowViewControl { get; }

        IViewControlWrapper ViewControl { get; }

        bool LoadFailed { get; }

        SystemItemProperties ItemProperties { get; }

        Task<System.Collections.Generic.IEnumerable<IExtAction>> GetExternalActions();
    }
}
