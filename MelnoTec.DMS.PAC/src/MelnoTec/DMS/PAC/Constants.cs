using System;

namespace MelnoTec.DMS.PAC
{
    /// <summary>
    /// Fixed ids, names and values of the archive format.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Id of the root folder of the file system part.
        /// </summary>
        public const string RootFolderId = "00000000-0000-4000-a000-000000000000";

        /// <summary>
        /// Id of the root field group of the metadata fields.
        /// </summary>
        public const string RootFieldGroupId = "00000000-0000-4000-a000-000000000001";

        /// <summary>
        /// Parent of removed fields, which stay known by id.
        /// </summary>
        public const string DeletedEntryPath = "__deleted__";

        /// <summary>
        /// Field holding the export information of a file.
        /// </summary>
        public const string ExportDocumentFieldId = "PacFile.ExportDocument";

        /// <summary>
        /// Zip entry holding the serialized <see cref="PacState"/>.
        /// </summary>
        public const string StateFileName = "pac.state";

        public const string MyFavoritesFileName = "favorites.state";

        // Subfile names: "id/id_@" for the working copy, "id/id_001_000_000_000_@" for a version.
        public const string SubfileDirectorySeparator = "/";
        public const string SubfileVersionSeparator = "_";
        public const string SubfileNameSeparator = "_@";

        /// <summary>
        /// Joins the archive id and the user's SID into the per-archive user id.
        /// </summary>
        public const string UserLoginSeparator = "/";

        // States written to the journal.
        public const string FileStateActive = "Active";
        public const string FileStateExpired = "Expired";
        public const string FileStateDelete = "Deleted";
        public const string FileStateOnNewestVersion = "OnNewestVersion";
        public const string FileStateLaterVersionFound = "LaterVersionFound";
        public const string FileStateNoVersionFound = "NoVersionFound";

        /// <summary>
        /// Field type of the full text search over all field values.
        /// </summary>
        public const string PACOBJECTSGROUP = "PACOBJECTS";
        public const string SEARCHSTRING_ID = "SEARCHSTRING";

        // File name filters: '*' any text, '?' one character.
        public const string WILDCARD = "*";
        public const string WILDCARDCONVERTED = ".*";
        public const string WILDCARDPLACEHOLDER = "?";
        public const string WILDCARDPLACEHOLDERCONVERTED = ".";

        /// <summary>
        /// Quiet time after the last change before an auto-save writes the archive.
        /// </summary>
        public static readonly TimeSpan AutoSaveInterval = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Share of the quota from which the soft check reports the quota.
        /// </summary>
        public const double DiskQuotaWarnLevel = 0.9;
    }
}
