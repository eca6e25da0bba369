using System.Collections;
using System.Collections.ObjectModel;

namespace TorroNix.HomeView.Models
{
    /// <summary>What the home view shows: the start page or a connection's page.</summary>
    internal interface IHomeViewContent
    {
        HomeViewModel Parent { get; }

        string Name { get; }

        /// <summary>A message shown above the menu (e.g. the password is about to expire), or null.</summary>
        string Notification { get; }

        /// <summary>The menu's entries (MenuItemModel).</summary>
        IList MenuItems { get; }

        ObservableCollection<object> ToolItems { get; }

        /// <summary>The entry whose sub menu is open; null closes it.</summary>
        IMenuItemModel SelectedMenuItem { get; set; }
    }
}
