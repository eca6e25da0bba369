using MelnoTec.SME.SharedTypes.Menu;
using System;
using System.Runtime.Serialization;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// A menu configuration item. Uniquely identified by id.
    /// </summary>
    public interface IERPMenu : IIndicatorConfig
    {
        /// <summary>
        /// Unique item id
        /// </summary>
        String Id { get; set; }
        /// <summary>
        /// Item display name
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// The tile for the app
        /// </summary>
        String TileName { get; set; }
        /// <summary>
        /// The action for the app
        /// </summary>
        String ActionName { get; set; }
        /// <summary>
        /// Item icon name
        /// </summary>
        String Icon { get; set; }
        /// <summary>
        /// Name to identify redundant groups
        /// </summary>
        String MergeGroup { get; set; }
        /// <summary>
        /// The view, associated with this menu
        /// </summary>
        String ViewName { get; set; }
        /// <summary>
        /// App name
        /// </summary>
        String AppName { get; set; }
        /// <summary>
        /// Sub-Groups for this item
        /// </summary>
        IMenuGroup[] Groups { get; set; }
        /// <summary>
        /// Item visiblity
        /// </summary>
        Boolean Hidden { get; set; }
        /// <summary>
        /// Type of this item
        /// </summary>
        MenuConfigType Type { get; set; }
        /// <summary>
        /// Flag indicating if the old menu UI should be shown
        /// (this changes how the app/view for the tile is resolved)
        /// </summary>
        Boolean ShowOldMenu { get; }

        /// <summary>
        /// Clone the menu and bind the new one to conn
        /// </summary>
        /// <param name="conn">The connection object to use.
        /// Usally this config will be stored, but we need an active
        /// connection for return value</param>
        IERPMenu Clone(ERPConnection conn);
    }

    /// <summary>
    /// A group of menu items
    /// </summary>
    public interface IMenuGroup
    {
        /// <summary>
        /// Group display name
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// Name to identify redundant groups
        /// </summary>
        String MergeName { get; set; }
        /// <summary>
        /// Items of this group
        /// </summary>
        IMenuItem[] Items { get; set; }

        /// <summary>
        /// Clone the group and bind the new one to conn
        /// </summary>
        /// <param name="conn">The connection object to use</param>
        IMenuGroup Clone(ERPConnection conn);
    }

    /// <summary>
    /// A single entry of a menu group
    /// </summary>
    public interface IMenuItem : IIndicatorConfig
    {
        /// <summary>
        /// Item display name
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// Unique item id
        /// </summary>
        String Id { get; set; }
        /// <summary>
        /// ID of the linked application
        /// </summary>
        Int32? AppId { get; set; }
        /// <summary>
        /// Item icon name
        /// </summary>
        String Icon { get; set; }
        /// <summary>
        /// App name
        /// </summary>
        String AppName { get; set; }
        /// <summary>
        /// The view, associated with this item
        /// </summary>
        String ViewName { get; set; }
        /// <summary>
        /// The action executed on the view
        /// </summary>
        String ViewAction { get; set; }
        /// <summary>
        /// The parameter of the view action
        /// </summary>
        String ViewActionParameter { get; set; }
        /// <summary>
        /// Flag indicating if entities are selectable
        /// </summary>
        Boolean SelectEntites { get; set; }
        /// <summary>
        /// Filter for the entity selection
        /// </summary>
        String SelectionFilter { get; set; }
        /// <summary>
        /// Flag indicating if the item is a favourite
        /// </summary>
        Boolean IsFavourite { get; set; }

        /// <summary>
        /// Clone the item and bind the new one to conn
        /// </summary>
        /// <param name="conn">The connection object to use</param>
        IMenuItem Clone(ERPConnection conn);
    }

    /// <summary>
    /// Type of the menu configuration
    /// </summary>
    public enum MenuConfigType
    {
        /// <summary>
        /// Item links to a custom view with dynamic content
        /// </summary>
        [EnumMember]
        ViewItem = 0,
        /// <summary>
        /// Item is a group with sub-items
        /// </summary>
        [EnumMember]
        GroupItem = 1,
        /// <summary>
        /// Item is a reference to another menu item without an own view.
        /// This item is a leaf.
        /// </summary>
        [EnumMember]
        RefItem = 2,
        /// <summary>
        /// Item is an action that is executed when it gets clicked.
        /// </summary>
        [EnumMember]
        ActionItem = 3,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Item = ViewItem, Group = GroupItem, MenuGroup = GroupItem, Reference = RefItem, AppMenu = RefItem, Unknown = 5,
        TableView = ViewItem, MenuView = 7,
    }
}
