using System.Collections.ObjectModel;
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF;
using MelnoTec.DMS.ClientPlugin.BAF.Configuration;

/// <summary>
/// The add-on's configuration items for the host: one root item listing the server's applications
/// (each with its virtual groups), kept in step with the configurations the server reports.
/// </summary>
internal sealed class ConfigTree
{
    private readonly ConnectionAddon connectionAddon;
    private readonly ObservableCollection<IConfigItem> configItems = new ObservableCollection<IConfigItem>();
    private ConfCache confCache;
    private ApplicationMenuItemList rootItem;

    public ConfigTree(ConnectionAddon addon)
    {
        connectionAddon = addon;
    }

    public ConnectionAddon GetConnectionAddon() => connectionAddon;

    public ConfCache GetConfCache() => confCache;

    public ApplicationMenuItemList GetRootItem() => rootItem;

    public ObservableCollection<IConfigItem> GetConfigItems() => configItems;

    public void InitializeRoot(ConfApplication[] applications)
    {
        confCache = new ConfCache(connectionAddon, applications);
        rootItem = new ApplicationMenuItemList(this)
        {
            Id = "baf." + connectionAddon.AddonId,
            Name = tr._("Applications"),
            ImageName = "PluginImage.png"
        };
        configItems.Add(rootItem);
        RefreshItems(applications, true);
    }

    /// <summary>
    /// Takes the server's configurations into the cache and the root's children: items of
    /// applications no longer reported go, new ones come, the others are updated in place; with
    /// rebuild all items are made anew.
    /// </summary>
    public void RefreshItems(ConfApplication[] applications, bool rebuild)
    {
        confCache.Refresh(applications ?? new ConfApplication[0]);
        if (rebuild)
            rootItem.AddItems(null);
        rootItem.AddItems(confCache.Applications);
        rootItem.ControlWrapper?.Update();
    }
}
