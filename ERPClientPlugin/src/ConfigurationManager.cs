using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.ObjectModel;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Handles Application-Configuration items
    /// </summary>
    class ConfigurationManager
    {
        /// <summary>
        /// Is True after initialization
        /// </summary>
        bool m_isInitialized = false;

        /// <summary>
        /// <see cref="ConfCache"/>
        /// </summary>
        ConfCache m_configurationCache;

        /// <summary>
        /// Gets the root configuration item
        /// </summary>
        internal ConfigRootItem RootItem => m_configRootItem;

        /// <summary>
        /// <see cref="RootItem"/>
        /// </summary>
        private ConfigRootItem m_configRootItem;

        /// <summary>
        /// <see cref="Addon"/>
        /// </summary>
        private ConnectionAddon m_addon;

        /// <summary>
        /// internal Value Change-Events to refresh configuration on: those that change what the
        /// cache holds (the applications with their tables, interfaces and view group tree, and the
        /// views of the view structure)
        /// </summary>
        internal static System.Collections.Generic.HashSet<NotificationType> ReloadTypes = new System.Collections.Generic.HashSet<NotificationType>
        {
            NotificationType.ApplicationAdded, NotificationType.ApplicationChanged, NotificationType.ApplicationRemoved,
            NotificationType.ViewGroupAdded, NotificationType.ViewGroupChanged, NotificationType.ViewGroupRemoved,
            NotificationType.ViewAdded, NotificationType.ViewChanged, NotificationType.ViewRemoved,
            NotificationType.TableAdded, NotificationType.TableChanged, NotificationType.TableRemoved,
            NotificationType.InterfaceAdded, NotificationType.InterfaceChanged, NotificationType.InterfaceRemoved,
        };

        /// <summary>
        /// <see cref="ConfigItems"/>
        /// </summary>
        private readonly ObservableCollection<IConfigItem> m_configItems = new ObservableCollection<IConfigItem>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="addon"></param>
        public ConfigurationManager(ConnectionAddon addon)
        {
            this.Addon = addon;
        }

        /// <summary>
        /// <see cref="RootItem"/>
        /// </summary>
        /// <param name="value"></param>
        private void SetRootItem(ConfigRootItem value)
        {
            m_configRootItem = value;
        }


        /// <summary>
        /// Gets the connection addon
        /// </summary>
        public ConnectionAddon Addon
        {
            get { return m_addon; }
            private set { m_addon = value; }
        }

        /// <summary>
        /// Gets the configuration items to display
        /// </summary>
        public ObservableCollection<IConfigItem> ConfigItems
        {
            get { return m_configItems; }
        }

        /// <summary>
        /// Initializes the Configuration
        /// </summary>
        /// <param name="viewStruct"></param>
        internal void Initialize(ERPViewStructure viewStruct)
        {
            // Checking before and again inside the lock avoids taking the lock once initialized
            // while still preventing two threads from initializing together.
            if (m_isInitialized)
                return;
            lock (this)
            {
                if (m_isInitialized)
                    return;
                // Without a connection the manager stays uninitialized, so a later call can try
                // again.
                if (Addon.ERPConnection == null)
                    return;
                this.m_configurationCache = new ConfCache(Addon, viewStruct);
                SetRootItem(new ConfigRootItem(this, m_configurationCache) { Id = "root", Name = tr._("Configuration"), ImageName = "configuration", SortIndex = 200 });
                // The initial load skips Refresh because the cache was just built from the same
                // view structure.
                Reload(viewStruct, true);
                // The flag is set only after a load attempt, and Reload catches its own errors, so
                // a failed first load still counts as initialized.
                m_isInitialized = true;
            }
        }

        /// <summary>
        /// Reloads a list of configuration items
        /// </summary>
        public void Reload(ERPViewStructure viewStruct, bool initial = false)
        {
            try
            {
                lock (this)
                {
                    // Reload runs under the same lock as Initialize, so a refresh cannot overlap
                    // with building the cache. Before Initialize has run, the cache and root item
                    // are null; the resulting exception is caught and only logged.
                    if (!initial)
                        m_configurationCache.Refresh(viewStruct);

                    RootItem.ChangeCollection(m_configurationCache.Applications);
                    // The root node appears only when at least one application exists; otherwise
                    // the visible list is emptied.
                    if (RootItem.ChildItems.Count > 0)
                    {
                        // Contains prevents adding the root a second time on later reloads.
                        if (!m_configItems.Contains(RootItem))
                            m_configItems.Add(RootItem);
                    }
                    else
                        m_configItems.Clear();
                }            
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed reload leaves the previous tree
                // in place.
                Logging.WriteException(ex);
            }
        }


    }
}
