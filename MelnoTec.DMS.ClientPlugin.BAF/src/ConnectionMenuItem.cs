/*
 * View model for one main menu entry of a connection. It wraps a MainMenuItem and exposes its sub
 * items as SubMenuItemWrapper objects through a lazily created MenuItemSynchronizer keyed by sub
 * item Id. LoadMenuItem may be called again with a new MainMenuItem: it swaps the wrapped item,
 * copies name and icons, and merges the new sub items into the existing wrappers. Indicator values
 * flow upward, since each wrapper's UpdateIndicator calls UpdateParentIndicator here.
 */
using MelnoTec.BAF.Connection;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.BAF;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

internal sealed class ConnectionMenuItem : MenuItemBase, IMenuItemViewModel
{
    private MenuItemSynchronizer<SubMenuItem, SubMenuItemWrapper> subItemSync;
    private MainMenuItem mainMenuItem;
    private ConnectionAddon addon;
    /// <summary>
    /// Addon must be assigned before LoadMenuItem, which reads Addon.EntryCountManager; the Guid Id
    /// is replaced when the item has a merge group.
    /// </summary>
    public ConnectionMenuItem(ConnectionAddon addon, MainMenuItem menuItem)
      : base(Guid.NewGuid().ToString(), menuItem.Name)
    {
        Addon = addon;
        LoadMenuItem(menuItem);
        Command = new DelegateCommand<string>(ExecuteCommand, CanExecuteCommand);
        MainItemCommand = new DelegateCommand<string>(ExecuteMainItemCommand, CanExecuteMainItemCommand);
    }

    public IIndicatorItem Item
    {
        get
        {
            return mainMenuItem;
        }
    }

    public void UpdateIndicator(int value)
    {
        IndicatorValue = value;
        // A value of 0 hides the indicator; 3 shows it with 3.
        ShowIndicator = value != 0;
    }

    public void UpdateParentIndicator()
    {
        // Sums only when the main item has no indicator of its own, e.g. sub items at 2 and 5 give
        // 7.
        if (string.IsNullOrEmpty(Item.IndicatorId))
        {
            int x = SubItems.Sum(item => item.IndicatorValue);
            UpdateIndicator(x);
        }
    }

    public ConnectionAddon Addon
    {
        get
        {
            return addon;
        }
        protected set
        {
            addon = value;
        }
    }

    public override bool IsVisible
    {
        get
        {
            // The entry is visible with a view or a main action URL; otherwise it needs at least
            // one visible sub item, and with none it is hidden.
            if (!(HasView || mainMenuItem.MainAction?.Url != null))
            {
                if (SubItems.Count > 0)
                {
                    return SubItems.Any(a => a.IsVisible);
                }
                return false;
            }
            return true;
        }
        set
        {
            base.IsVisible = value;
        }
    }

    public bool MatchesMergeGroup(MainMenuItem menuItem)
    {
        // Null and empty merge groups count as equal.
        if ((mainMenuItem.MergeGroup ?? string.Empty) != (menuItem.MergeGroup ?? string.Empty))
        {
            return false;
        }
        return true;
    }

    public void LoadMenuItem(MainMenuItem menuItem)
    {
        // The two EntryCountManager calls bracket the swap, so the first sees the previous item
        // still current and the second sees the new one.
        Addon.EntryCountManager.vw(this);
        mainMenuItem = menuItem;
        Addon.EntryCountManager.vv(this);
        if (!string.IsNullOrEmpty(mainMenuItem.Icon))
        {
            IconName = mainMenuItem.Icon;
        }
        if (!string.IsNullOrWhiteSpace(menuItem.MergeGroup))
        {
            // Entries sharing a merge group therefore share an Id.
            Id = menuItem.MergeGroup;
        }
        ShowOldMenu = menuItem.MainAction == null;
        Name = mainMenuItem.Name;
        IconName = mainMenuItem.Icon;
        if (menuItem.MainAction != null)
        {
            MainItemName = menuItem.MainAction.Name;
            MainItemIcon = menuItem.MainAction.Icon;
        }
        // Reading SubItems creates the synchronizer on first load, so the following merge has
        // something to submit into.
        _ = SubItems;
        MergeSubItems();
        RaisePropertyChanged(StringResolver.GetString(-1710206890));
    }

    public override ObservableCollection<MelnoTec.DMS.ClientPlugin.API.IMenuItem> SubItems
    {
        get
        {
            if (subItemSync == null)
            {
                // Starts from an empty list and matches wrappers by sub item Id, so a reload
                // updates wrappers in place instead of recreating them.
                subItemSync = new MenuItemSynchronizer<SubMenuItem, SubMenuItemWrapper>(new List<SubMenuItem>(), e => e.Id, CreateSubItem, (a, e) => { e.ApplySubMenuItem(a); });
                MergeSubItems();
            }
            return subItemSync.GetMenuItems();
        }
    }

    private void MergeSubItems()
    {
        if (subItemSync == null)
        {
            return;
        }
        try
        {
            // Failures are logged and swallowed, which leaves the previous wrappers and indicator
            // values as they were.
            subItemSync.Submit(mainMenuItem?.Items);
            UpdateParentIndicator();
        }
        catch (Exception ex)
        {
            MelnoTec.Common.Logging.WriteException(ex);
        }
    }

    public bool HasChildren
    {
        get
        {
            ObservableCollection<MelnoTec.DMS.ClientPlugin.API.IMenuItem> subItems = SubItems;
            if (subItems == null)
            {
                return false;
            }
            return subItems.Any();
        }
    }

    private void ExecuteCommand(string addonId)
    {
        IMenuItem menuItem;
        // Without its own Url the entry opens its main action; with one, it opens itself.
        if (mainMenuItem?.Url == null)
        {
            menuItem = mainMenuItem.MainAction;
        }
        else
        {
            menuItem = mainMenuItem;
        }
        MenuItemActions.OpenMenuItem(Addon, menuItem, mainMenuItem.Icon, addonId);
    }

    private bool CanExecuteCommand(string addonId)
    {
        // Trace: no main action and Url set gives true; a main action with a Url gives true only
        // without sub items; anything else gives false.
        if (mainMenuItem?.MainAction != null || mainMenuItem?.Url == null)
        {
            if (mainMenuItem.MainAction != null && mainMenuItem.MainAction.Url != null)
            {
                return !HasChildren;
            }
            return false;
        }
        return true;
    }

    private void ExecuteMainItemCommand(string addonId)
    {
        MenuItemActions.OpenMenuItem(Addon, mainMenuItem.MainAction, mainMenuItem.Icon, addonId);
    }

    private bool CanExecuteMainItemCommand(string addonId)
    {
        // Enabled only when a main action exists and carries a Url.
        if (mainMenuItem?.MainAction != null)
        {
            return mainMenuItem?.MainAction.Url != null;
        }
        return false;
    }

    private SubMenuItemWrapper CreateSubItem(SubMenuItem subMenuItem)
    {
        return new SubMenuItemWrapper(Addon, this, subMenuItem);
    }
}
