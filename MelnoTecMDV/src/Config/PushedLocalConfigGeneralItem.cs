/*
 * A settings page model for the general local options, shown through LocalGeneralConfig. The
 * constructor builds the general config manager, wraps each of its eight pushed values in a
 * ModelValue and then calls InitModelValues once all of them are set. Choice lists for
 * notification intervals, preview types and languages come from static sources, not from the
 * manager. Language settings are offered only when the parent's connection has a configuration
 * that lacks the NO_TRANSLATION permission.
 */
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Collections.Generic;
using System.Windows;
using TorroNix.Config.Views;

namespace TorroNix.Config
{
    class PushedLocalConfigGeneralItem : PushedGlobalSettingsConfigItem
    {
        internal PushedLocalConfigGeneralItem(PushedGlobalSettingsGroupItem parent, ConfigurationPartConfigWrapper configWrapper)
            : base(parent, new PushedLocalConfigGeneralConfigManager(), configWrapper)
        {
            // The cast is needed because the base class keeps the manager under its base type.
            PushedLocalConfigGeneralConfigManager configManager = m_ConfigManager as PushedLocalConfigGeneralConfigManager;
            ExtendedLogging = new ModelValue<bool>(configManager.General.ExtendedLogging);
            SoftwareRendering = new ModelValue<bool>(configManager.General.SoftwareRendering);
            ShowNotifications = new ModelValue<bool>(configManager.General.ShowNotifications);
            GotoFirstResult = new ModelValue<bool>(configManager.General.GotoFirstResult);
            EnableResultsHighlighting = new ModelValue<bool>(configManager.General.EnableResultsHighlighting);
            NotificationInterval = new ModelValue<TimeSpan>(configManager.General.NotificationInterval);
            Languages = new ModelValue<LanguageSettings>(configManager.General.Languages);
            PreviewType = new ModelValue<ConfigPreviewType>(configManager.General.PreviewType);
            // Runs only after every ModelValue property above has been assigned.
            InitModelValues();

            // False when the parent, its connection or the configuration is null, and false when
            // NO_TRANSLATION is granted; for example, a null parent gives false without calling
            // HasPermission.
            LanguageConfigurationIsAvailable = parent?.Connection?.Configuration != null && !Helper.HasPermission(parent.Connection.Configuration, DMSConnection.NO_TRANSLATION);
        }

        public ModelValue<bool> ExtendedLogging { get; private set; }
        public ModelValue<bool> SoftwareRendering { get; private set; }
        public ModelValue<ConfigPreviewType> PreviewType { get; private set; }
        public ModelValue<bool> ShowNotifications { get; private set; }
        public ModelValue<TimeSpan> NotificationInterval { get; private set; }
        /// <summary>
        /// Interval choices come from GeneralConfigGroup, not from this item's manager.
        /// </summary>
        public TimeSpan[] TimeSpans => GeneralConfigGroup.NotificatonTimeSpans;
        public IEnumerable<ConfigPreviewType> PreviewTypes => EnumLoader.PreviewTypes;
        public ModelValue<LanguageSettings> Languages { get; private set; }
        public bool LanguageConfigurationIsAvailable { get; private set; }
        public ModelValue<bool> EnableResultsHighlighting { get; private set; }
        public ModelValue<bool> GotoFirstResult { get; private set; }

        /// <summary>
        /// Both language lists are read from GeneralConfigGroup on each access.
        /// </summary>
        public IEnumerable<string> ClientLanguages => GeneralConfigGroup.AllClientLanguages;
        public IEnumerable<string> ApplicationLanguages => GeneralConfigGroup.AllApplicationLanguages;

        public override FrameworkElement EditControl => new LocalGeneralConfig() { DataContext = this };
    }
}
