namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Permissions of the server configuration (ConnectionConfiguration.Permissions) that the desktop client checks
    /// by this class's name.
    /// </summary>
    public static class DMSPermissions
    {
        /// <summary>The user may change the Outlook add-in settings the server pushes to its clients.</summary>
        public const string PERMISSION_UpdateOutlook = "update_outlook";
        public const string USER_MANAGEMENT = "user_management";
        public const string START_PAGE_CONFIG = "start_page_config";
        /// <summary>A file's archive period may be chosen freely (not only from the server's periods).</summary>
        public const string FilesArchiveEdit = "custom_timespan";
    }

    /// <summary>Keys of the server configuration's values (ConnectionConfiguration.Configuration).</summary>
    public static class ServerConnectionConfigurationEntries
    {
        /// <summary>When the server's configuration was created.</summary>
        public const string Created = "Created";
    }
}
