/*
 * Declares the pushed general settings and the manager that owns them. The group creates eight
 * JSON-backed values, each under its own key with a default. Language and preview type go through
 * custom value converters; the others use none. The manager adds one such group named "general"
 * under its root group and exposes it as General for the settings items to wrap.
 */
using MelnoTec.DMS.Connection;
using System;

namespace TorroNix.Config
{
    class PushedLocalConfigGeneralConfigGroup : PushGroup
    {
        /// <summary>
        /// Each field is created once in the constructor and then only read through the matching
        /// property below.
        /// </summary>
        private readonly JsonConfigPushValue<bool> extendedLogging;
        private readonly JsonConfigPushValue<bool> showNotifications;
        private readonly JsonConfigPushValue<TimeSpan> notificationInterval;
        private readonly JsonConfigPushValue<ConfigPreviewType> previewType;
        private readonly JsonConfigPushValue<bool> softwareRendering;
        private readonly JsonConfigPushValue<bool> enableResultsHighlighting;
        private readonly JsonConfigPushValue<bool> gotoFirstResult;
        private readonly JsonConfigPushValue<LanguageSettings> languages;

        public PushedLocalConfigGeneralConfigGroup(PushGroup parent, string name) : base(parent, name)
        {
            extendedLogging = new JsonConfigPushValue<bool>(this, "extended-logging", false);
            showNotifications = new JsonConfigPushValue<bool>(this, "show-notifications", true);
            // Defaults to five minutes between notifications.
            notificationInterval = new JsonConfigPushValue<TimeSpan>(this, "notification-interval", TimeSpan.FromMinutes(5));
            softwareRendering = new JsonConfigPushValue<bool>(this, "software-rendering", false);
            enableResultsHighlighting = new JsonConfigPushValue<bool>(this, "enable-results-highlighting", true);
            gotoFirstResult = new JsonConfigPushValue<bool>(this, "goto-first-result", true);
            // The language value starts as a fresh LanguageSettings and is read and written
            // through its own converter.
            languages = new JsonConfigPushValue<LanguageSettings>(this, "language", new LanguageSettings(), new LanguageSettingsValueConverter());
            // The preview type defaults to PreferAttached and, like languages, is converted by a
            // dedicated converter.
            previewType = new JsonConfigPushValue<ConfigPreviewType>(this, "preview-type", ConfigPreviewType.PreferAttached, new PreviewTypeValueConverter());
        }

        public JsonConfigPushValue<bool> ExtendedLogging => extendedLogging;
        public JsonConfigPushValue<bool> ShowNotifications => showNotifications;
        public JsonConfigPushValue<TimeSpan> NotificationInterval => notificationInterval;
        public JsonConfigPushValue<ConfigPreviewType> PreviewType => previewType;
        public JsonConfigPushValue<bool> SoftwareRendering => softwareRendering;
        public JsonConfigPushValue<bool> EnableResultsHighlighting => enableResultsHighlighting;
        public JsonConfigPushValue<bool> GotoFirstResult => gotoFirstResult;
        public JsonConfigPushValue<LanguageSettings> Languages => languages;
    }

    class PushedLocalConfigGeneralConfigManager : PushConfigManager
    {
        private readonly PushedLocalConfigGeneralConfigGroup generalConfigGroup;

        internal PushedLocalConfigGeneralConfigManager()
        {
            // The group is created under RootGroup with the name "general", so every key above
            // lives inside that group.
            generalConfigGroup = new PushedLocalConfigGeneralConfigGroup(RootGroup, "general");
        }

        public PushedLocalConfigGeneralConfigGroup General => generalConfigGroup;
    }
}
