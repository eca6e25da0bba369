/*
 * Declares the pushed phone settings and their manager. The group creates seven JSON-backed
 * values: two flags and five strings. Only the country code among the strings is given a default.
 * The manager places the group under its root as "phone" and exposes it as Phone for
 * PushedLocalConfigPhoneItem.
 */
namespace TorroNix.Config
{
    class PushedLocalConfigPhoneConfigGroup : PushGroup
    {
        private readonly JsonConfigPushValue<bool> enabled;
        private readonly JsonConfigPushValue<string> line;
        private readonly JsonConfigPushValue<string> extPrefix;
        private readonly JsonConfigPushValue<string> countryCode;
        private readonly JsonConfigPushValue<string> areaCode;
        private readonly JsonConfigPushValue<string> intPhonePrefix;
        private readonly JsonConfigPushValue<bool> showNotifications;

        public PushedLocalConfigPhoneConfigGroup(PushGroup parent, string name) : base(parent, name)
        {
            // Phone integration starts enabled, while its notifications start off.
            enabled = new JsonConfigPushValue<bool>(this, "enabled", true);
            // Line, extension prefix, area code and international prefix are created without a
            // default value argument.
            line = new JsonConfigPushValue<string>(this, "line");
            extPrefix = new JsonConfigPushValue<string>(this, "ext-prefix");
            // The only string value here that is created with an explicit default.
            countryCode = new JsonConfigPushValue<string>(this, "ctry-code", "49");
            areaCode = new JsonConfigPushValue<string>(this, "area-code");
            intPhonePrefix = new JsonConfigPushValue<string>(this, "int-prefix");
            showNotifications = new JsonConfigPushValue<bool>(this, "show-notifications", false);
        }

        public JsonConfigPushValue<bool> Enabled => enabled;
        public JsonConfigPushValue<string> Line => line;
        public JsonConfigPushValue<string> ExtPrefix => extPrefix;
        public JsonConfigPushValue<string> CountryCode => countryCode;
        public JsonConfigPushValue<string> AreaCode => areaCode;
        public JsonConfigPushValue<string> IntPhonePrefix => intPhonePrefix;
        public JsonConfigPushValue<bool> ShowNotifications => showNotifications;
    }

    class PushedLocalConfigPhoneConfigManager : PushConfigManager
    {
        private readonly PushedLocalConfigPhoneConfigGroup phoneConfigGroup;

        internal PushedLocalConfigPhoneConfigManager()
        {
            // Every phone key is stored inside the group named "phone" under RootGroup.
            phoneConfigGroup = new PushedLocalConfigPhoneConfigGroup(RootGroup, "phone");
        }

        public PushedLocalConfigPhoneConfigGroup Phone => phoneConfigGroup;
    }
}
