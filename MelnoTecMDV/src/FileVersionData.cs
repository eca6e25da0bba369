using MelnoTec.DMS.Connection.Types;

namespace TorroNix
{
    /// <summary>
    /// Pairs a file with an optional version; VersionInfo stays null when no version is given.
    /// </summary>
    internal class FileVersionData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileVersionData"/> class.
        /// </summary>
        /// <param name="fdi">The file data info.</param>
        /// <param name="vi">The version info.</param>
        public FileVersionData(FileDataInfo fdi, VersionInfo vi = null)
        {
            // Both values are fixed at construction; neither is checked for null.
            FileInfo = fdi;
            VersionInfo = vi;
        }

        /// <summary>
        /// Gets the file info.
        /// </summary>
        public FileDataInfo FileInfo { get; }

        /// <summary>
        /// Gets the version info.
        /// </summary>
        public VersionInfo VersionInfo { get; }
    }
}
