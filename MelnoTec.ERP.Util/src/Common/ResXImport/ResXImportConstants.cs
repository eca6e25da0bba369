namespace MelnoTec.Common.ResXImport
{
    /// <summary>
    /// Where an import package keeps its parts: the description file and the folders of entity files
    /// and documents, all below the archive's root folder.
    /// </summary>
    public static class ResXImportConstants
    {
        /// <summary>
        /// Id of the archive's root folder (the parent the package's folders and description are
        /// created in and looked up under).
        /// </summary>
        public const string PAC_CFG_FOLDER_NAME = "00000000-0000-4000-a000-000000000000";

        public const string PAC_DESCRIPTION_FILENAME = ResXImportDescription.FileName;

        public const string PAC_CFG_FILES_FOLDER_NAME = "entities";

        public const string PAC_CFG_DOCS_FOLDER_NAME = "documents";
    }
}
