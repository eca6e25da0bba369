using System.Resources;

/// <summary>
/// The texts and fixed names of the DMS import (Resources.resx).
/// </summary>
internal static class Resources
{
    /// <summary>
    /// The class has no namespace, so the resource base name is just "Resources".
    /// </summary>
    private static readonly ResourceManager manager = new ResourceManager(typeof(Resources).FullName, typeof(Resources).Assembly);

    /// <summary>
    /// Each access reads the string again, in the current UI culture.
    /// </summary>
    internal static string DMSRootFolder { get { return manager.GetString("DMSRootFolder"); } }

    internal static string DMSRootFolderId { get { return manager.GetString("DMSRootFolderId"); } }

    internal static string dmsConfigNotFound { get { return manager.GetString("dmsConfigNotFound"); } }

    internal static string pluginConfigNotFound { get { return manager.GetString("pluginConfigNotFound"); } }

    internal static string noAccessOrDoesNotExist { get { return manager.GetString("noAccessOrDoesNotExist"); } }

    internal static string noAccessOrDoesNotExist2 { get { return manager.GetString("noAccessOrDoesNotExist2"); } }

    internal static string pathNotPresent { get { return manager.GetString("pathNotPresent"); } }

    internal static string folderAlreadyExists { get { return manager.GetString("folderAlreadyExists"); } }

    internal static string successfullyCreatedFolder { get { return manager.GetString("successfullyCreatedFolder"); } }

    internal static string directoryNotCreated { get { return manager.GetString("directoryNotCreated"); } }

    internal static string importFileNotFound { get { return manager.GetString("importFileNotFound"); } }

    internal static string fileImportError { get { return manager.GetString("fileImportError"); } }

    internal static string fileImportErrorLogged { get { return manager.GetString("fileImportErrorLogged"); } }

    internal static string fileImportError2 { get { return manager.GetString("fileImportError2"); } }
}
