/*
 * A model for the add-in settings kept on the server: a list of Outlook and Office action links
 * plus a pushed SaveAsMsg flag and a config type. UpdateActions rebuilds Links from two JSON
 * strings and ties each link to the connection. It then calls SelectFirstAndSaveState.
 * GetActionsConfigString goes the other way: it saves each link's fields, optionally checks them
 * and serializes each link type into its own string. The pushed settings are loaded by
 * UpdateSettings and read back by GetSettingsString. A baseline of the config type is kept so that
 * HasChanges can also report a changed type on top of the base class's tracking.
 */
using MelnoTec.DMS.Connection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TorroNix.Config
{
    class ServerActionsOutlookAddinSettingsModel : OutlookAddinSettingsModelBase
    {
        private SystemConnection m_Connection;
        private PushedOfficeAddInConfigManager m_ConfigManager;
        /// <summary>
        /// The config type as of the last load or SaveState; HasChanges compares against it.
        /// </summary>
        private GlobalConfigType m_InitialConfigType;

        public ServerActionsOutlookAddinSettingsModel(SystemConnection connection, Func<MelnoTec.SME.GUI.ISMEHelperService> helperService) : base(helperService)
        {
            m_Connection = connection;
            m_ConfigManager = new PushedOfficeAddInConfigManager();

            SaveAsMsg = new ModelValue<bool>(m_ConfigManager.Office.SaveAsMsg);
            // The flag is added to m_ModelValues so the base class's list of model values includes
            // it.
            m_ModelValues.Add(SaveAsMsg);
        }

        public GlobalConfigType ConfigType
        {
            get => m_ConfigManager.ConfigType;
            set
            {
                // Notification is raised only when the value actually changes.
                if (m_ConfigManager.ConfigType != value)
                {
                    m_ConfigManager.ConfigType = value;
                    RaisePropertiesChanged(nameof(ConfigType));
                }
            }
        }

        public override void UpdateActions(string outlookActionsConfigString, string officeActionsConfigString)
        {
            // Links is cleared first, so repeated calls replace the list instead of appending to
            // it.
            Links.Clear();

            if (!string.IsNullOrEmpty(outlookActionsConfigString))
            {
                // The outer catch logs a failure to parse the whole Outlook string and skips it;
                // the Office section below is still read.
                try
                {
                    foreach (var link in Newtonsoft.Json.JsonConvert.DeserializeObject<List<DMSOutlookActionLinkModel>>(outlookActionsConfigString))
                    {
                        // A link that fails to initialize is logged and left out, while the
                        // remaining links are still added.
                        try
                        {
                            link.Connection = m_Connection;
                            link.InitFields(m_Connection);
                            Links.Add(link);
                        }
                        catch (Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MelnoTec.Common.Logging.WriteException(ex);
                }
            }

            // Office links are handled the same way and are appended after the Outlook links.
            if (!string.IsNullOrEmpty(officeActionsConfigString))
            {
                try
                {
                    foreach (var link in Newtonsoft.Json.JsonConvert.DeserializeObject<List<DMSOfficeActionLinkModel>>(officeActionsConfigString))
                    {
                        try
                        {
                            link.Connection = m_Connection;
                            link.InitFields(m_Connection);
                            Links.Add(link);
                        }
                        catch (Exception ex)
                        {
                            MelnoTec.Common.Logging.WriteException(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MelnoTec.Common.Logging.WriteException(ex);
                }
            }

            // Runs even if both strings were empty or failed, so an empty list is still selected
            // and saved as state.
            SelectFirstAndSaveState();
        }

        public override OfficeConfiguration GetActionsConfigString(bool checkData)
        {
            // Fields are saved on every link before any check, so the serialized data reflects the
            // current edits.
            foreach (var link in Links)
                link.SaveFields();

            // The first link that fails Check becomes SelectedLink and the exception is rethrown,
            // so no configuration is returned.
            if (checkData)
            {
                foreach (var link in Links)
                {
                    try
                    {
                        link.Check();
                    }
                    catch
                    {
                        SelectedLink = link;
                        throw;
                    }
                }
            }

            var configObj = new OfficeConfiguration();
            // Links are split by type and keep their order within each type; for example, [Outlook
            // A, Office B, Outlook C] gives Office [B] and Outlook [A, C].
            configObj.Office = Newtonsoft.Json.JsonConvert.SerializeObject(Links.OfType<DMSOfficeActionLinkModel>().ToArray());
            configObj.Outlook = Newtonsoft.Json.JsonConvert.SerializeObject(Links.OfType<DMSOutlookActionLinkModel>().ToArray());
            return configObj;
        }

        protected override SystemConnection Connection => m_Connection;

        public override bool ConfigureServerSettings => true;

        internal string GetSettingsString()
        {
            return m_ConfigManager.GetJsonString();
        }

        internal void UpdateSettings(string jsonString)
        {
            // After loading, the loaded type becomes the baseline, and RaisePropertiesChanged with
            // no arguments refreshes all bound properties.
            m_ConfigManager.Load(jsonString);
            m_InitialConfigType = m_ConfigManager.ConfigType;
            RaisePropertiesChanged();
        }

        public override bool HasChanges
        {
            get
            {
                // Reports a change when the base class does or when the config type differs from
                // its baseline.
                return base.HasChanges
                    || m_InitialConfigType != m_ConfigManager.ConfigType;
            }
        }

        internal override void SaveState()
        {
            base.SaveState();
            // The base state is saved first, then the current type becomes the new baseline, so
            // HasChanges becomes false for the type.
            m_InitialConfigType = m_ConfigManager.ConfigType;
        }
    }
}
