using System.Resources;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    /// <summary>
    /// The add-on's texts (Strings.resx).
    /// </summary>
    internal static class Strings
    {
        private static readonly ResourceManager manager = new ResourceManager(typeof(Strings).FullName, typeof(Strings).Assembly);

        public static string Confirmation => manager.GetString(nameof(Confirmation));
        public static string ErrorSavingTheFile => manager.GetString(nameof(ErrorSavingTheFile));
        public static string MissingAddDocumentPermission => manager.GetString(nameof(MissingAddDocumentPermission));
        public static string MissingUpdateFileContentPermission => manager.GetString(nameof(MissingUpdateFileContentPermission));

        /// <summary>{0} the name of the file already in the folder.</summary>
        public static string SaveToAssociatedFile => manager.GetString(nameof(SaveToAssociatedFile));

        /// <summary>Shown for the server's built-in "Administrators" group.</summary>
        public static string ServerAdministrators => manager.GetString(nameof(ServerAdministrators));
    }

    /// <summary>
    /// The add-on's resources (Resources.resx).
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager manager = new ResourceManager(typeof(Resources).FullName, typeof(Resources).Assembly);

        /// <summary>Icon of the add-on's windows.</summary>
        public static string AddonIcon => manager.GetString(nameof(AddonIcon));
    }
}
