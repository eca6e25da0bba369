/*
 * Wraps a configuration view group as an item in the ERP configuration tab. The constructor sets
 * the item's identity and then calls Update. Update copies the group's name and icon, and it
 * builds the control wrapper for the group's view only the first time it runs. Dispose releases
 * that wrapper's control.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    /// <summary>
    /// Represents a StaticView Configuration item
    /// </summary>
    class StaticViewConfigItem : ConfigurationItem, IDisposable
    {
        /// <summary>
        /// The wrapped view group
        /// </summary>
        ConfViewGroup m_viewGroup;

        /// <summary>
        /// The connection addon
        /// </summary>
        private ConnectionAddon m_addon;

        /// <summary>
        /// The configuration cache
        /// </summary>
        private ConfCache m_configurationClientCache;

        /// <summary>
        /// Provides additional context menu items for the view
        /// </summary>
        private Func<ObservableCollection<IContextMenuItemModel>> m_AdditionalContextMenuItems;

        /// <summary>
        /// True if disposed of - else false
        /// </summary>
        private bool m_disposed;


        public StaticViewConfigItem(string parentId, ConnectionAddon addon, ConfCache cCache, ConfViewGroup viewGroup, Func<ObservableCollection<IContextMenuItemModel>> additionalContextMenuItems = null)
        {
            //Wrap StaticView item
            SortIndex = 10;
            // Addon and cache must be assigned before Update runs, since Update reads both to find
            // the view.
            m_addon = addon;
            m_configurationClientCache = cCache;
            this.m_AdditionalContextMenuItems = additionalContextMenuItems;
            // Joins the parent id and the group id, so parent "app" and group 7 give "app.7".
            Id = $"{parentId}.{viewGroup.Id.ToString()}";
            Update(viewGroup);
        }

        public void Update(ConfViewGroup viewGroup)
        {
            this.m_viewGroup = viewGroup;
            ImageName = viewGroup.IconName ?? "mappingGrid";
            Name = viewGroup.Name;
            // Only the first Update builds the wrapper: the view is taken from the cached view
            // structure, or fetched from the connection if not found there, and later calls keep
            // it.
            if (ControlWrapper == null)
            {
                //Create Controlwrapper
                var view = m_configurationClientCache.ViewStructure?.Views.FirstOrDefault(a => a.Id == viewGroup.ViewId.Value) ?? m_addon.ERPConnection.GetViews(new int[] { viewGroup.ViewId.Value }).FirstOrDefault();
                ControlWrapper = new ERPViewControlWrapper(m_addon, view) { AdditionalContextMenuItems = m_AdditionalContextMenuItems };
            }           
            // Tells UpdateItem listeners that the name or icon may have changed.
            RaiseUpdateItem();
        }
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (ControlWrapper != null)
                        ControlWrapper.DisposeControl();
                }
                m_disposed = true;
            }
        }

        /// <see cref="IDisposable.Dispose()"/>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
