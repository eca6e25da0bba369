/*
 * A settings page model for the phone options, shown through PhoneConfig. The constructor builds
 * the phone config manager and wraps each of its seven pushed values in a ModelValue, then calls
 * InitModelValues. The names of the available lines are fetched from the PhoneManager instance
 * each time the view reads them.
 */
using System.Windows;
using TorroNix.Config.Views;

namespace TorroNix.Config
{
    class PushedLocalConfigPhoneItem : PushedGlobalSettingsConfigItem
    {
        internal PushedLocalConfigPhoneItem(PushedGlobalSettingsGroupItem parent, ConfigurationPartConfigWrapper configWrapper)
                    : base(parent, new PushedLocalConfigPhoneConfigManager(), configWrapper)
        {
            // The cast back to the concrete manager is needed to reach its Phone group.
            PushedLocalConfigPhoneConfigManager configManager = m_ConfigManager as PushedLocalConfigPhoneConfigManager;
            Enabled = new ModelValue<bool>(configManager.Phone.Enabled);
            Line = new ModelValue<string>(configManager.Phone.Line);
            ExtPrefix = new ModelValue<string>(configManager.Phone.ExtPrefix);
            CountryCode = new ModelValue<string>(configManager.Phone.CountryCode);
            AreaCode = new ModelValue<string>(configManager.Phone.AreaCode);
            IntPhonePrefix = new ModelValue<string>(configManager.Phone.IntPhonePrefix);
            ShowNotifications = new ModelValue<bool>(configManager.Phone.ShowNotifications);

            // Called only after all seven ModelValue properties are set.
            InitModelValues();
        }

        /// <summary>
        /// The line list is queried anew on every read rather than cached.
        /// </summary>
        public string[] LineNames => PhoneManager.Instance.GetLineNames();

        public ModelValue<bool> Enabled { get; private set; }
        public ModelValue<string> Line { get; private set; }
        public ModelValue<string> ExtPrefix { get; private set; }
        public ModelValue<string> CountryCode { get; private set; }
        public ModelValue<string> AreaCode { get; private set; }
        public ModelValue<string> IntPhonePrefix { get; private set; }
        public ModelValue<bool> ShowNotifications { get; private set; }

        /// <summary>
        /// Each read returns a new view with this item as its DataContext.
        /// </summary>
        public override FrameworkElement EditControl => new PhoneConfig() { DataContext = this };
    }
}
