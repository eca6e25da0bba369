using System;
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.HomeView.Models;

namespace TorroNix.Collections
{
    /// <summary>
    /// The menu entries of one source as home view entries; an entry keeps its model (and so the index
    /// it got when first wrapped) while the source changes around it.
    /// </summary>
    internal class SaveIndexProxyCollection : ProxyCollection<MenuItemModel, IMenuItem>
    {
        public SaveIndexProxyCollection(IEnumerable<IMenuItem> source, Func<IMenuItem, MenuItemModel> wrap)
            : base(source, wrap)
        {
        }
    }
}
