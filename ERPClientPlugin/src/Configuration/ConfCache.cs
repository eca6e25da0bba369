/*
 * Keeps the ERP configuration elements in memory and serves configurations and permissions by
 * application id. Saves go through the ERP connection on a background task while a wait window is
 * shown, and then patch the cached arrays. GetConfigurationElements runs once in the constructor
 * and again on each Refresh. ServerUpdateTimestamp is set only by Refresh, so it stays null until
 * Refresh is first called.
 */
using System;
using System.Linq;

using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.Common.WPF;
using System.Windows;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    internal class ConfCache
    {
        private ConfigurationElements m_data;
        private DateTime? m_serverUpdateTimestamp;

        public ConfCache(ConnectionAddon addon, ERPViewStructure viewStruct)
        {
            this.Addon = addon;
            this.m_data = this.Addon.ERPConnection.GetConfigurationElements();
            this.ViewStructure = viewStruct;
        }

        public ConnectionAddon Addon { get; private set; }

        /// <summary>
        /// Replaces the whole cached data set and records the server timestamp at the time of the
        /// reload.
        /// </summary>
        public void Refresh(ERPViewStructure viewStruct)
        {
            this.ViewStructure = viewStruct;
            this.m_data = this.Addon.ERPConnection.GetConfigurationElements();
            this.m_serverUpdateTimestamp = this.Addon.ERPConnection.ServerTimestamp;
        }

        public ERPViewStructure ViewStructure { get; private set; }
        
        public DateTime? ServerUpdateTimestamp
        {
            get { return m_serverUpdateTimestamp; }
        }

        public ConfApplication[] Applications
        {
            get { return m_data.Applications; }
        }

        public ConfApplicationConfiguration GetConfiguration(int applicationId)
        {
            // Returns the first match, or null when the application has no configuration.
            return m_data.Configurations.FirstOrDefault(a => a.ApplicationId == applicationId);
        }

        /// <summary>
        /// Returns the configuration the server sent back, which is read after WaitWindow.Show
        /// returns. It is null when the server returned nothing.
        /// </summary>
        public ConfApplicationConfiguration SaveConfiguration(ConfApplicationConfiguration conf)
        {
            ConfApplicationConfiguration updatedConf = null;

            Task task = Task.Run(() =>
            {
                updatedConf = this.Addon.ERPConnection.SaveApplicationConfigurations(new[] { conf }).FirstOrDefault();
                if (updatedConf != null)
                {
                    // Drops the old entry for this application and appends the new one, so there
                    // is at most one entry per ApplicationId and the array order changes.
                    var list = this.m_data.Configurations.Where(a => a.ApplicationId != updatedConf.ApplicationId).ToList();
                    list.Add(updatedConf);
                    this.m_data.Configurations = list.ToArray();
                }
                else
                {
                    // When the server sends nothing back, the whole cache is reloaded from the
                    // server, on the task's thread.
                    this.Refresh(this.ViewStructure);
                }
            });

            WaitWindow.Show(tr._("Saving configuration..."), task);

            return updatedConf;
        }


        public ConfApplicationPermissions GetPermissions(int applicationId)
        {
            return m_data.Permissions.FirstOrDefault(a => a.ApplicationId == applicationId);
        }

        /// <summary>
        /// Works like SaveConfiguration, but on the Permissions array.
        /// </summary>
        public ConfApplicationPermissions SavePermissions(ConfApplicationPermissions perm)
        {
            ConfApplicationPermissions updatedPerm = null;

            Task task = Task.Run(() =>
            {
                updatedPerm = this.Addon.ERPConnection.SaveApplicationPermissions(new[] { perm }).FirstOrDefault();
                if (updatedPerm != null)
                {
                    // Any other entry with the same ApplicationId is replaced by the returned
                    // permissions, which then go last in the array.
                    var list = this.m_data.Permissions.Where(a => a.ApplicationId != updatedPerm.ApplicationId).ToList();
                    list.Add(updatedPerm);
                    this.m_data.Permissions = list.ToArray();
                }
                else
                {
                    this.Refresh(this.ViewStructure);
                }
            });

            WaitWindow.Show(tr._("Saving permissions..."), task);

            return updatedPerm;
        }
    }
}
