namespace MelnoTec.DMS.ClientPlugin.BAF.Configuration
{
    internal static class Constants
    {
        /// <summary>Name of the server lock held while the applications are edited.</summary>
        public const string ConfigLockId = "__baf.config";

        /// <summary>Folder under which uploads whose name carries folders but no path are placed: the DMS root.</summary>
        public const string Escaping = MelnoTec.DMS.App.Connect.Connection.ROOT_PATH;
    }

    /// <summary>
    /// Virtual groups of an application: their members are users, groups and folders; the folder of
    /// this name holds the templates and is listed first after the groups.
    /// </summary>
    internal static class VirtualGroups
    {
        public const string TEMPLATE_FOLDER_NAME = "Templates";
    }
}
