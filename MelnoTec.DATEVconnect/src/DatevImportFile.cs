using System.IO;

namespace MelnoTec.DATEVconnect
{
    /// <summary>
    /// FileSize is set by the caller and is what the size limits check; it is not read from
    /// FileContent.
    /// </summary>
    public class DatevImportFile
    {
        /// <summary>
        /// The content of the file that should be transferd to datev.
        /// </summary>
        public Stream FileContent { get; set; }
        
        /// <summary>
        /// The file name that should be transferd to datev.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The size of the file that should be transferd to datev. Used for size restriction checks.
        /// </summary>
        public long FileSize { get; set; }
    }
}
