namespace MelnoTec.DMS.ClientPlugin.BAF.Apps
{
    /// <summary>
    /// Names of the permissions the BAF server keeps per resource: opening the add-on's programs
    /// (resource: the add-on's installation) and viewing an application's data (resource: the
    /// application id).
    /// </summary>
    internal static class AppAccess
    {
        public const string Open = MelnoTec.BAF.BAFGlobals.AppManagementPermission;
        public const string View = "baf_app_view";
    }
}
