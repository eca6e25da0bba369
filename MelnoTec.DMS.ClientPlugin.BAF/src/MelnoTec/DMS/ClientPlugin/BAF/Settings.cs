namespace MelnoTec.DMS.ClientPlugin.BAF
{
    /// <summary>
    /// Names under which the add-on keeps its settings: its folder below the host's configuration
    /// path, and the keys of the Outlook and Office action links in the configuration it hands to
    /// the host (followed by the add-on's name, as the ERP plug-in writes them).
    /// </summary>
    internal static class Settings
    {
        public const string ConfigPath = "MelnoTec.DMS.ClientPlugin.BAF";
        public const string ConfigOutlookActions = "officeLink";
        public const string ConfigOfficeActions = "officeLinks";
    }
}
