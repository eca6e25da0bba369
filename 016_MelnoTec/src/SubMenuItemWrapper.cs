using MelnoTec.BAF.Connection;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.BAF;

internal sealed class SubMenuItemWrapper : MenuItemBase, IMenuItemViewModel
{
    private SubMenuItem subMenuItem;
    private ConnectionMenuItem parentMenu;
    private ConnectionAddon addon;
    public IIndicatorItem Item
    {
        get
        {
            return subMenuItem;
        }
    }

    public void UpdateIndicator(int value)
    {
        IndicatorValue = value;
        ShowIndicator = value != 0;
        // Changes propagate upward, so the parent's summed badge stays current.
        parentMenu?.UpdateParentIndicator();
    }

    public override bool ShowIndicator
    {
        get
        {
            return base.ShowIndicator;
        }
        set
        {
            base.ShowIndicator = value;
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

    public bool IsVisibleForItem(SubMenuItem item)
    {
        // Always false, whatever the item.
        return false;
    }

    public void ApplySubMenuItem(SubMenuItem item)
    {
        // Unregisters before replacing subMenuItem and registers afterwards, so the count manager
        // always tracks the current item.
        Addon.EntryCountManager.vw(this);
        subMenuItem = item;
        Addon.EntryCountManager.vv(this);
        if (!string.IsNullOrEmpty(subMenuItem.Icon))
        {
            IconName = subMenuItem.Icon;
        }
        Name = subMenuItem.Name;
        IconName = subMenuItem.Icon;
        RaisePropertyChanged(StringResolver.GetString(-1710206890));
    }
}
