using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using MelnoTec.Common;
using MelnoTec.Common.GUI;
using TorroNix.Config;


namespace TorroNix
{
    /// <summary>
    /// Singleton class of the configuration
    /// </summary>
    class ConfigManager : Singleton<ConfigManager>, IGroupParent
    {
        /// <summary>
        /// reference to ini file.
        /// </summary>
        private IniConfig m_IniConfig;

        /// <summary>
        /// EventHandler, witch indicates that the configuration was saved.
        /// </summary>
        private EventHandler m_OnConfigurationSaved;

        #region Config groups
        /// <summary>
        /// Phone settings.
        /// </summary>
        private readonly PhoneConfigGroup m_PhoneConfigGroup;

        /// <summary>
        /// General settings.
        /// </summary>
        private readonly GeneralConfigGroup m_GeneralConfigGroup;

        /// <summary>
        /// Office settings.
        /// </summary>
        private readonly OfficeConfigGroup m_OfficeConfigGroup;

        #endregion Config groups

        /// <summary>
        /// List of all config groups.
        /// </summary>
        private readonly List<ConfigGroup> m_Groups = new List<ConfigGroup>();

        #region Event handling

        /// <summary>
        /// On configuration save
        /// </summary>
        public event EventHandler ConfigurationSaved
        {
            add { m_OnConfigurationSaved += value; }
            remove { m_OnConfigurationSaved -= value; }
        }
        #endregion Event handling

        /// <summary>
        /// Construct a new setting object and get the configuration from the file.
        /// </summary>
        public ConfigManager()
        {
            // The INI file has to be opened before the groups are built, because the general and
            // phone groups read and write through it.
            m_IniConfig = new IniConfig(new IniSettingsProviderEx().GetSettingsPath(true, true));

            m_GeneralConfigGroup = new GeneralConfigGroup(this, Strings.GENERAL, m_IniConfig);
            m_PhoneConfigGroup = new PhoneConfigGroup(this, Strings.PHONE, m_IniConfig);
            m_OfficeConfigGroup = new OfficeConfigGroup(this, Strings.OFFICE);

            // The config is loaded without JSON at this point. m_Groups is never filled in this
            // class, so the group loop in LoadConfig runs only over whatever has been added to
            // Groups.
            LoadConfig(null);
        }

        #region IGroupParent members

        /// <summary>
        /// Phone settings group page.
        /// </summary>
        public PhoneConfigGroup Phone { get { return m_PhoneConfigGroup; } }

        /// <summary>
        /// General settings group page.
        /// </summary>
        public GeneralConfigGroup General { get { return m_GeneralConfigGroup; } }

        /// <summary>
        /// Office settings group page.
        /// </summary>
        public OfficeConfigGroup Office { get { return m_OfficeConfigGroup; } }

        /// <summary>
        /// List of all settings group pages.
        /// </summary>
        public List<ConfigGroup> Groups { get { return m_Groups; } }

        #endregion IGroupParent members

        public GlobalConfigType GlobalConfigType
        {
            get { return GlobalConfigType.Client; }
        }

        /// <summary>
        /// Reload settings.
        /// </summary>
        public void Reload()
        {
            m_IniConfig.Load();

            // The add-in settings are loaded again after the INI file, and then LoadConfig reads
            // both files once more.
            Singleton<Config.OutlookAddinSettingsCollector, Config.OutlookAddinSettingsCollector>.Instance.LoadConfig();

            LoadConfig(null);
        }

        /// <summary>
        /// Save settings.
        /// </summary>
        public void Save()
        {
            m_IniConfig.Save();

            // Update addin file
            Singleton<Config.OutlookAddinSettingsCollector, Config.OutlookAddinSettingsCollector>.Instance.SaveConfig(false);

            // The event fires only after both the INI file and the add-in file have been written.
            if (m_OnConfigurationSaved != null)
            {
                m_OnConfigurationSaved(this, new EventArgs());
            }
        }

        /// <summary>
        /// Update the language part of the add-in file.
        /// </summary>
        public void SaveLanguage()
        {
            Singleton<Config.OutlookAddinSettingsCollector, Config.OutlookAddinSettingsCollector>.Instance.SaveConfig(true);
        }

        /// <summary>
        /// Load from file configuration.
        /// </summary>
        /// <param name="json">json structure.</param>
        private void LoadConfig(JToken? json)
        {
            // Loading also writes back. The INI file and the add-in file are saved right after the
            // groups are applied, so every load persists the merged state.
            m_IniConfig.Load();

            Singleton<Config.OutlookAddinSettingsCollector, Config.OutlookAddinSettingsCollector>.Instance.LoadConfig();


            foreach (ConfigGroup group in Groups)
            {
                // Each group gets its own section of the JSON, found by its name. A missing
                // section or a null json passes null to the group.
                group.LoadConfig(json?[group.Name]);
            }

            m_IniConfig.Save();

            // Update addin file
            Singleton<Config.OutlookAddinSettingsCollector, Config.OutlookAddinSettingsCollector>.Instance.SaveConfig(false);
        }

        #region Interfaces methods

        /// <summary>
        /// Load json configuration and create new config objects.
        /// </summary>
        /// <param name="configurationString">json configuration as string</param>
        internal void LoadConfigurationString(string configurationString)
        {
            try
            {
                // An empty string skips parsing, but it is still saved as the last received value
                // below, which overwrites the earlier one.
                if (!String.IsNullOrEmpty(configurationString))
                {
                    LoadConfig(JToken.Parse(configurationString));
                }
                // The raw string is stored only after it has parsed and been applied. Invalid JSON
                // throws before this point, so the old stored value is kept.
                m_IniConfig.Sections[IniSections.CONFIGURATION][IniValues.LASTRECEIVEDDEFAULTSETTINGS].Value = configurationString;
                m_IniConfig.Save();
                // The settings are reloaded so that LastReceivedDefaultSettings picks up the value
                // that was just written.
                Properties.Settings.Default.Reload();
            }
            catch
            {

            }
        }
        #endregion Interfaces methods

        #region Handlers

        /// <summary>
        /// Intialize the last received configuration string.
        /// </summary>
        internal void Initialize()
        {
            // The defaults received last are applied again at startup. When there are none, the
            // settings loaded from the file stay unchanged.
            var configurationString = TorroNix.Properties.Settings.Default.LastReceivedDefaultSettings;
            if (!String.IsNullOrEmpty(configurationString))
            {
                this.LoadConfigurationString(configurationString);
            }
        }

        #endregion Handlers
    }
}
