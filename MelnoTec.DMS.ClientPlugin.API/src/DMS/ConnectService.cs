namespace MelnoTec.DMS.ClientPlugin.API.DMS
{
    /// <summary>
    /// The DMS server's custom notifications about the applications it connects: their source and
    /// names (CustomNotificationEventArgs.Source / Name). An app's open and close carry its id in the
    /// data under "AppId".
    /// </summary>
    public static class ConnectService
    {
        public const string APP_ID = "APPS";

        public const string EVENT_MENUITEMS_CHANGED = "MENUITEMS_CHANGED";
        public const string EVENT_MENU_CHANGED = "MENU_CHANGED";
        public const string EVENT_EXTACTIONS_CHANGED = "EXTACTIONS_CHANGED";
        public const string EVENT_CONFIG_CHANGED = "CONFIG_CHANGED";
        public const string EVENT_APPOPEN = "APPOPEN";
        public const string EVENT_APPCLOSED = "APPCLOSED";
    }
}
