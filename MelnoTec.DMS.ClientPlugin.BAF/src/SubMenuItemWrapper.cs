/*
 * View model for one sub item of a connection menu entry. The parent ConnectionMenuItem's
 * synchronizer creates it and refreshes it through ApplySubMenuItem. Its indicator changes are
 * reported to the parent so it can re-sum.
 */
using DevExpress.Mvvm;
using MelnoTec.BAF.Connection;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.BAF;

internal sealed class SubMenuItemWrapper : MenuItemBase, IMenuItemViewModel
{
    private SubMenuItem subMenuItem;
    private ConnectionMenuItem parentMenu;
    private ConnectionAddon addon;

    /// <summary>
    /// The wrapper takes the sub item's id, so the parent's synchronizer finds it again; its command
    /// opens the sub item's page.
    /// </summary>
    public SubMenuItemWrapper(ConnectionAddon addon, ConnectionMenuItem parent, SubMenuItem item)
      : base(item.Id, item.Name)
    {
        Addon = addon;
        parentMenu = parent;
        ApplySubMenuItem(item);
        // Both lambdas read the field, so after ApplySubMenuItem the command opens the new sub
        // item; it is enabled only while that item has a Url.
        Command = new DelegateCommand<string>(addonId => MenuItemActions.OpenMenuItem(Addon, subMenuItem, subMenuItem.Icon, addonId), addonId => subMenuItem.Url != null);
    }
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
        // The parent re-sums only when its own main item has no indicator id.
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
        return false;
    }

    public void ApplySubMenuItem(SubMenuItem item)
    {
        // As in the parent, these calls bracket the swap: the first sees the old item, the second
        // the new one.
        Addon.EntryCountManager.vw(this);
        subMenuItem = item;
        Addon.EntryCountManager.vv(this);
        // IconName is then assigned again without the check, so a null or empty icon ends up
        // stored as well.
        if (!string.IsNullOrEmpty(subMenuItem.Icon))
        {
            IconName = subMenuItem.Icon;
        }
        Name = subMenuItem.Name;
        IconName = subMenuItem.Icon;
        // Raises the same property name the parent raises after a reload.
        RaisePropertyChanged(StringResolver.GetString(-1710206890));
    }
}
