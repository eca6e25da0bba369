namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a result for subfolder request
    /// </summary>
    public class EntriesResult
    {
        /// <summary>
        /// The search ressults
        /// </summary>
        public FileSystemEntry[] Entries { get; set; }

        /// <summary>
        /// Only for internal use. Pass null at this time.
        /// </summary>
        public Credential[] Credentials { get; set; }

        /// <summary>
        /// Indicates whether the parent is accessible
        /// </summary>
        public bool PermissionDenied { get; set; }
    }
}
