/*
 * Builds the configuration group that lists applications. Each ConfApplication becomes an
 * ApplicationConfigurationItem kept in step by a ConfigItemSynchronizer, which starts empty and
 * keys items by GetItemId. New keys go through CreateItem, and known keys are refreshed with
 * ApplyConfApplication. When a server configuration flag is true, the constructor also attaches an
 * applications manager host as the control.
 */
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF;
using System;
using System.Collections.ObjectModel;

internal sealed class ApplicationMenuItemList : ConfigItemGroup<ConfApplication, ApplicationConfigurationItem>
{
    private ConfigTree configTree;
    public ApplicationMenuItemList(ConfigTree tree)
    {
        configTree = tree;
        // A missing key, or a value that UtilityFunctions.ToBool turns into false, leaves
        // ControlWrapper unset.
        if (tree.GetConnectionAddon().BAFConnection.ServerConfiguration.TryGetValue(StringResolver.GetString(-1710209556), out var p) && UtilityFunctions.ToBool(p))
        {
            ApplicationsManagerHost m = new ApplicationsManagerHost(tree.GetConfCache());
            // The factory hands out a new, empty collection on every call, so the host's context
            // menus carry no entries from here.
            m.SetContextMenuFactory(() => new ObservableCollection<IContextMenuItemModel>());
            ControlWrapper = m;
        }
    }

    protected override ConfigItemSynchronizer<ConfApplication, ApplicationConfigurationItem> CreateItems()
    {
        return new ConfigItemSynchronizer<ConfApplication, ApplicationConfigurationItem>(Array.Empty<ConfApplication>(), GetItemId, CreateItem, (a, e) => { e.ApplyConfApplication(a); });
    }

    private string GetItemId(ConfApplication application)
    {
        // The group Id prefix ties each key to this group, while the application id keeps keys
        // apart within it.
        return Id + StringResolver.GetString(-1710209501) + application.Id.ToString();
    }

    private ApplicationConfigurationItem CreateItem(ConfApplication application)
    {
        return new ApplicationConfigurationItem(configTree, application);
    }
}
