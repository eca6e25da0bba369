namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Modus für den Verzeichnisexport
    /// </summary>
    public enum DirectoryExportMode
    {
        /// <summary>
        /// Alle Versionen exportieren
        /// </summary>
        ExportAllVersions,


        /// <summary>
        /// Nur die neueste Version exportieren
        /// </summary>
        ExportNewestVersion,


        /// <summary>
        /// Die neueste Version inklusive Metadaten exportieren
        /// </summary>
        ExportNewestVersionInclMetaData,

        // Names the callers use for the modes above
        ExportAll = ExportAllVersions,
        ExportLatest = ExportNewestVersion,
        OnlyCurrentVersion = ExportNewestVersion,
        ExportLatestIncludingHistory = ExportNewestVersionInclMetaData,
    }
}
